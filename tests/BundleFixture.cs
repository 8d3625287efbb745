using System.IO;
using Burn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

// The tests share the statics of WixInstallBA, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupPagesLib.Tests
{
    /// <summary>
    /// Creates WixInstallBA through BootstrapperApplicationFactory with the Burn stand-in's
    /// engine, as the launcher does (App.config names WixInstallBA as the host), so that
    /// WixInstallBA.SetupModel talks to a real Engine. The engine logs to LogFile.
    /// </summary>
    public class BundleFixture
    {
        public BundleFixture()
        {
            LogFile = Path.GetTempFileName();
            BurnEngine engine = new BurnEngine();
            engine.SetVariable("WixBundleLog", LogFile);
            Command command = default(Command);
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
        }

        public string LogFile { get; private set; }

        public static WixInstallBA.SetupModel Model
        {
            get { return WixInstallBA.WixInstallBA.SetupModel; }
        }

        /// <summary>
        /// The variable's value as the engine holds it.
        /// </summary>
        public static string Variable(string name)
        {
            return Model.Engine.StringVariables[name];
        }
    }

    [CollectionDefinition("Bundle")]
    public class BundleCollection : ICollectionFixture<BundleFixture>
    {
    }
}
