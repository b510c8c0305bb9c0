/*
 * Static class whose static constructor only prints one console line.
 */
using System;

namespace GarvoTix
{


    public static class DBHelper
    {
        static DBHelper()
        {
            System.Console.WriteLine("ciao");
        }
        
     

    }

}
