using System;
using System.IO;
using Xunit;

// The engine stand-in and the tests share process-wide settings (IEP_ENGINE_DIR and the others),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iep_app.Tests
{
    /// <summary>Points IEP_ENGINE_DIR at a new empty folder for one test.</summary>
    public sealed class EngineFolder : IDisposable
    {
        public readonly string path = Path.Combine(Path.GetTempPath(), "iep_test_" + Guid.NewGuid().ToString("N"));

        public EngineFolder()
        {
            Directory.CreateDirectory(this.path);
            Environment.SetEnvironmentVariable("IEP_ENGINE_DIR", this.path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IEP_ENGINE_DIR", null);
            Directory.Delete(this.path, true);
        }
    }
}
