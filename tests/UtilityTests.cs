using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvveLio;
using EvveLio.Collections;
using EvveLio.Utilities;
using SharedStack;
using Xunit;

namespace EvveLio.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// The Config folder sits next to the library: api.ts is the legacy file and api.ts2 the
        /// current one.
        /// </summary>
        static readonly string configDir = Path.Combine(Path.GetDirectoryName(typeof(Client).Assembly.Location), "Config");
        static readonly string ts = Path.Combine(configDir, "api.ts"), ts2 = Path.Combine(configDir, "api.ts2");

        static Client newClient()
        {
            return new Client("", "app", Path.GetTempPath(), false, "http");
        }

        [Fact]
        public void tokenSecretIsKeptEncryptedReusedMigratedAndReplaced()
        {
            // several clients reading at once from a clean Config folder all get one secret
            if (Directory.Exists(configDir)) Directory.Delete(configDir, true);
            var secrets = new string[8];
            // Eight clients start at once, and all must end up with the one secret written first.
            var readers = Enumerable.Range(0, 8).Select(i => new Thread(() => secrets[i] = newClient().tokenSecret)).ToList();
            readers.ForEach(t => t.Start());
            readers.ForEach(t => t.Join());
            string secret = secrets[0];
            Assert.All(secrets, s => Assert.Equal(secret, s));
            Assert.Equal(32, secret.Length);
            // The secret is stored TDES-encrypted under this key name, and the file does not
            // contain it in plain text.
            Assert.Equal(secret, Encryption.DecryptStringTDES(File.ReadAllText(ts2), "TOKEN_ENCRYPTION_KEY"));
            Assert.DoesNotContain(secret, File.ReadAllText(ts2));
            Assert.Equal(secret, newClient().tokenSecret);

            // legacy base64 file: migrated into api.ts2 and deleted
            File.WriteAllText(ts, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("legacysecret123")));
            Assert.Equal("legacysecret123", newClient().tokenSecret);
            Assert.False(File.Exists(ts));
            // This second read comes from api.ts2, since api.ts has been deleted.
            Assert.Equal("legacysecret123", newClient().tokenSecret);

            // a corrupt api.ts2 is replaced by a new secret
            File.WriteAllText(ts2, "corrupt");
            string replaced = newClient().tokenSecret;
            Assert.Equal(32, replaced.Length);
            Assert.Equal(replaced, newClient().tokenSecret);
        }

        [Fact]
        public void assemblyResolveLoadsTheTableEntryForThisBitnessAndNothingElse()
        {
            string dir = Path.GetDirectoryName(typeof(Client).Assembly.Location);
            // Copies a known assembly under the file name the resolver uses for this process's
            // bitness.
            string copy = Path.Combine(dir, AssemblyResolve.Is64Bit ? "Crypto64.dll" : "Crypto32.dll");
            File.Copy(typeof(Alphaleonis.Win32.Vss.VssUtils).Assembly.Location, copy, true);
            // Only the name is given; the resolver loads the copy made above.
            Assembly a = AssemblyResolve.GlobalAssemblyResolve(null, new ResolveEventArgs("Crypto, Version=1.0.0.0, Culture=neutral"));
            Assert.Equal(typeof(Alphaleonis.Win32.Vss.VssUtils).Assembly.FullName, a.FullName);
            Assert.Null(AssemblyResolve.GlobalAssemblyResolve(null, new ResolveEventArgs("Unknown, Version=1.0.0.0")));
        }

        public class Source
        {
            public event EventHandler<EventArgs> changed;
            public void raise() { if (changed != null) changed(this, EventArgs.Empty); }
        }

        [Fact]
        public void weakHandlersAreCalledUntilRemoved()
        {
            var source = new Source();
            int calls = 0;
            EventHandler<EventArgs> handler = (s, e) => calls++;
            var factory = new WeakEventHandlerFactory();
            // One handler is added through the factory by event name and one directly, so a single
            // raise counts 2.
            factory.AddWeakHandler(source, "changed", handler);
            source.changed += new WeakEventHandler<EventArgs>(handler);
            source.raise();
            Assert.Equal(2, calls);
            // Removal succeeds once; the directly added handler stays, so the next raise counts
            // only 1.
            Assert.True(factory.RemoveWeakHandler(source, "changed", handler));
            Assert.False(factory.RemoveWeakHandler(source, "changed", handler));
            source.raise();
            Assert.Equal(3, calls);
        }
    }
}
