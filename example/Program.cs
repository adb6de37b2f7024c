/*
 * Fetches the factory list through FactoryApi and prints each factory's id, code and description,
 * or the response message when the call fails.
 */
using LorlaDor;
using LorlaDor.Datasource;
using System;
using System.Collections.Generic;

namespace LorlaDor.Example
{
    class Program
    {
        static void Main()
        {
            ApiResponse result = FactoryApi.factories();

            if (!result.success)
            {
                Console.WriteLine(result.message);
                return;
            }

            // data holds the parsed List<Factory> on success.
            foreach (Factory factory in (List<Factory>)result.data)
            {
                Console.WriteLine(factory.id + " " + factory.code + " " + factory.description);
            }
        }
    }
}
