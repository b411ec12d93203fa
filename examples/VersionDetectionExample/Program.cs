/*
 * Prints whether each of the five edition checks holds on this machine; as the tests show, each
 * answer comes from a registry value under HKEY_LOCAL_MACHINE.
 */
using System;

namespace VersionDetectionExample
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("IsV0H {0}", VersionDetection.VersionDetection.IsV0H());
            Console.WriteLine("IsV0G {0}", VersionDetection.VersionDetection.IsV0G());
            Console.WriteLine("Is0428 {0}", VersionDetection.VersionDetection.Is0428());
            Console.WriteLine("IsV2020 {0}", VersionDetection.VersionDetection.IsV2020());
            Console.WriteLine("IsV2022 {0}", VersionDetection.VersionDetection.IsV2022());
        }
    }
}
