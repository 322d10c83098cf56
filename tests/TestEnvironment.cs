using System;
using System.IO;
using System.Runtime.CompilerServices;

// The tests share the registry, the certificate store and the windows of one process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace LTDClient.Core.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Empties the tests' own HOME (test.runsettings) before any test touches its certificate
        /// store or registry.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            if (home == null || !home.EndsWith("ltdclient-tests-home"))
            {
                throw new InvalidOperationException("The tests need HOME set by test.runsettings.");
            }
            if (Directory.Exists(home))
            {
                Directory.Delete(home, true);
            }
            Directory.CreateDirectory(home);
        }
    }
}
