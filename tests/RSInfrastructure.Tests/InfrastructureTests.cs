/*
 * Covers the small shared services. It maps regression mode names to modes, raises events on the
 * singleton hub, reads the registered folders, runs the Regressor checks without a HYP file, and
 * gets the ROM interface through ROMLoader.
 */
using System.Collections.Generic;
using BelneLia.Artemis.RSInfrastructure;
using Xunit;

namespace RSInfrastructure.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void RegressionModeNamesMapToModesAndBack()
        {
            // Each listed name must map to a real mode and back to the identical text.
            foreach (string name in new[] { "ROMPredict", "ROMTune1", "ROMTune2", "ROMTune3", "ROMSave" })
            {
                RegressionMode mode = RegressionModeUtility.StringToMode(name);
                Assert.NotEqual(RegressionMode.Unknown, mode);
                Assert.Equal(name, RegressionModeUtility.ModeToString(mode));
            }
            // Matching is case-sensitive, and null yields Unknown instead of throwing.
            Assert.Equal(RegressionMode.Unknown, RegressionModeUtility.StringToMode("romtune1"));
            Assert.Equal(RegressionMode.Unknown, RegressionModeUtility.StringToMode(null));
            // The values that IROM.SetMode hands across assemblies.
            Assert.Equal(new[] { 0, 5 }, new[] { (int)RegressionMode.ROMPredict, (int)RegressionMode.Unknown });
        }

        [Fact]
        public void RSEventRaisesBothMessagesToSubscribers()
        {
            // Raising with no subscribers must not throw.
            RSEvent.Instance.OnOOMFMessageEvent("nobody listens");
            RSEvent.Instance.OnServerMessageEvent("nobody listens");

            List<string> got = new List<string>();
            RSEvent.OOMFMessageHandler oomf = m => got.Add("oomf:" + m);
            RSEvent.ServerMessageHandler server = m => got.Add("server:" + m);
            RSEvent.Instance.OOMFMessageEvent += oomf;
            RSEvent.Instance.ServerMessageEvent += server;
            // RSEvent.Instance is one object shared by every test. The handlers are removed in
            // finally so they never receive messages from later tests, even when an assertion
            // fails.
            try
            {
                RSEvent.Instance.OnOOMFMessageEvent("a");
                RSEvent.Instance.OnServerMessageEvent("b");
            }
            finally
            {
                RSEvent.Instance.OOMFMessageEvent -= oomf;
                RSEvent.Instance.ServerMessageEvent -= server;
            }
            // Each event reaches only its own handler, in the order raised.
            Assert.Equal(new[] { "oomf:a", "server:b" }, got);
        }

        [Fact]
        public void RSUtilityReadsTheRegisteredFolders()
        {
            Installer.Register();
            RSUtility util = new RSUtility();
            // The folders read here are the ones Installer.Register set up just before.
            Assert.Equal(Installer.ExeDir, util.GetExeDir());
            Assert.Equal(Installer.ModelDir, util.GetModelDir());
        }

        [Fact]
        public void RegressorWithoutHypFileIsNotLoadableNorConsistent()
        {
            // Only DatasetFile is set. With no HYP file, both checks return false rather than
            // throwing.
            Regressor regressor = new Regressor();
            regressor.DatasetFile = Installer.Data("fcc_tuning.xml");
            Assert.False(regressor.isHypFileLoadable());
            Assert.False(regressor.checkHYPFileAndInputDataFileConsistency());
        }

        [Fact]
        public void ROMLoaderGivesTheROMInterface()
        {
            Installer.Register();
            string status = null;
            // status is filled through ref with a fixed success text when the interface is
            // obtained.
            IROM rom = ROMLoader.GetROM(ref status);
            Assert.NotNull(rom);
            Assert.Equal("ROM interface successfully obtained", status);
        }
    }
}
