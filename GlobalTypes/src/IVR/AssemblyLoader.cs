/*
 * Loads every assembly in the application's base directory whose file name fits the Combiner.dll
 * pattern. Each one is recorded in a static dictionary keyed by the first four characters of its
 * file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GlobalTypes.IVR
{
    public class AssemblyLoader
    {
        public static Assembly langCombiner;
        public static Assembly ruCombiner;
        public static Assembly roCombiner;
        public static Assembly deCombiner;
        public static Assembly nlCombiner;

        public static Dictionary<string, Assembly> LangAssemblies { get; private set; }

        public AssemblyLoader()
        {
            LangAssemblies = new Dictionary<string, Assembly>();

            string[] lib_files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory,
                                                    "????Combiner.dll");
            foreach (string assembly in lib_files)
            {
                // Directory.GetFiles returns full paths, so Path.Combine yields the same path
                // here; langCombiner ends up holding the last assembly loaded.
                langCombiner =
                    Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly));
                // Key example: "abcdCombiner.dll" gives "abcd". Each construction replaces the
                // static dictionary, so entries from an earlier instance are dropped.
                LangAssemblies.Add(Path.GetFileNameWithoutExtension(assembly).Remove(4), langCombiner);
            }
        }
    }
}
