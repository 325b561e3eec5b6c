/*
 * Covers shared pieces: chains of jobs run by ChainWorker, encrypted saving and loading of
 * WorkerConfig, S3 errors that must reach the caller, typed downloads that leave no temp copy, and
 * detection of password-protected zips. The chain jobs each append one character to
 * ChainContext.Path, so the final string records the order in which the jobs ran.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Scout.Common14;
using Scout.Common14.Aws;
using Xunit;

namespace Scout.Tests
{
    public class ChainJob : Job<ChainJob, ChainWorker, ChainContext>
    {
    }

    public class ChainWorker : JobWorker<ChainJob, ChainWorker, ChainContext>
    {
    }

    public class ChainContext : JobContext<ChainJob, ChainWorker, ChainContext>
    {
        /// <summary>
        /// Collects one character per job run; for example, "123" means First, Failing, then Last.
        /// </summary>
        public string Path = "";
    }

    public class First : ChainJob
    {
        /// <summary>
        /// The returned type names the next job to run; First hands on to Failing.
        /// </summary>
        public override Type Do() { Context.Path += "1"; return typeof(Failing); }
    }

    /// <summary>
    /// When Do throws, the test expects the worker to go on with the job named here, so Last still
    /// runs.
    /// </summary>
    [JobOnException(typeof(Last))]
    public class Failing : ChainJob
    {
        public override Type Do() { Context.Path += "2"; throw new InvalidOperationException(); }
    }

    /// <summary>
    /// Gives the job its Status text and MetaStatus, which are checked after the chain ends.
    /// </summary>
    [JobStatus("Done", UserStatus.Success)]
    public class Last : ChainJob
    {
        /// <summary>
        /// Returning null ends the chain and leaves Last as CurrentJob.
        /// </summary>
        public override Type Do() { Context.Path += "3"; return null; }
    }

    public class FailingWithoutTarget : ChainJob
    {
        /// <summary>
        /// This job has no JobOnException attribute, so its exception ends the chain and stays on
        /// CurrentJob.Exception.
        /// </summary>
        public override Type Do() { Context.Path += "x"; throw new InvalidOperationException(); }
    }

    public class CommonTests
    {
        [Fact]
        public void ChainFollowsNextTypesAndExceptionTargetsUntilNull()
        {
            var worker = new ChainWorker();
            worker.Run(typeof(First));
            Assert.Equal("123", worker.Context.Path);
            Assert.IsType<Last>(worker.CurrentJob);
            Assert.Equal("Done", worker.CurrentJob.Status);
            Assert.Equal(UserStatus.Success, worker.CurrentJob.MetaStatus);
            // Running the chain also sets the context's back-reference to the worker.
            Assert.Same(worker, worker.Context.Worker);
        }

        [Fact]
        public void ExceptionWithoutTargetEndsTheChain()
        {
            var worker = new ChainWorker();
            worker.Run(typeof(FailingWithoutTarget));
            Assert.Equal("x", worker.Context.Path);
            Assert.IsType<InvalidOperationException>(worker.CurrentJob.Exception);
        }

        [Fact]
        public void ConfigIsSavedEncryptedAndLoadsBack()
        {
            // A unique folder name keeps this config apart from any other under local application
            // data.
            var path = "scout-tests-" + Guid.NewGuid().ToString("N");
            var folder = System.Environment.SpecialFolder.LocalApplicationData;
            var config = new WorkerConfig(folder, path, "worker.cfg").New();
            config.Context.Id = Guid.NewGuid();
            config.Save();

            var file = Path.Combine(config.FileDirectory.FullName, "worker.cfg");
            var text = File.ReadAllText(file);
            // The plain id must not appear in the file, and the text must be recognised as
            // encrypted with the default salt and pass phrase.
            Assert.DoesNotContain(config.Context.Id.ToString(), text);
            Assert.True(new Crypter(Config.DefaultSalt, Config.DefaultPassPhrase).IsEncrypted(text));

            var loaded = new WorkerConfig();
            loaded.Load(folder, path, "worker.cfg");
            Assert.Equal(config.Scout.Id, loaded.Scout.Id);
            Assert.Equal(config.Context.Id, loaded.Context.Id);
            // The region was never set here, so us-east-1 must come back from the defaults after
            // saving and loading.
            Assert.Equal("us-east-1", loaded.Aws.Region);
            config.FileDirectory.Delete(true);
        }

        [Fact]
        public void S3FailuresReachTheCaller()
        {
            using (var context = new AwsContext(Guid.NewGuid(), S3StandIn.AwsConfig))
                Assert.ThrowsAny<Exception>(() => context.AwsHelper.S3_Download("missing.json", Win32Helper.GetTempDirectory()));
            var config = S3StandIn.AwsConfig;
            // With a bucket that does not exist, each listing call below must throw instead of
            // returning an empty result.
            config.Bucket = "no-such-bucket";
            using (var context = new AwsContext(Guid.NewGuid(), config))
            {
                Assert.ThrowsAny<Exception>(() => context.List("inbound", ".microsrequest.json"));
                Assert.ThrowsAny<Exception>(() => context.AwsHelper.S3_List(context.Id.ToString()));
                Assert.ThrowsAny<Exception>(() => context.AwsHelper.S3_ListObj(context.Id.ToString(), ".artefact"));
            }
        }

        [Fact]
        public void TypedDownloadLeavesNoTemporaryFiles()
        {
            using (var context = new AwsContext(Guid.NewGuid(), S3StandIn.AwsConfig))
            {
                var id = Guid.NewGuid();
                var name = "lock-" + id + ".json";
                // The object is uploaded and then read back typed; afterwards, no restock-* temp
                // folder may still hold a file with its name.
                context.AwsHelper.S3_Upload(name, new AwsContextLock { Id = id });
                Assert.Equal(id, context.AwsHelper.S3_Download<AwsContextLock>(name).Id);
                Assert.DoesNotContain(Directory.GetDirectories(Path.GetTempPath(), "restock-*"), x => File.Exists(Path.Combine(x, name)));
            }
        }

        [Fact]
        public void ArchiveWithEncryptedEntriesIsPasswordProtected()
        {
            var file = Win32Helper.GetTempFile("protected.zip");
            // Setting Password encrypts the entries written afterwards, which IsPasswordProtected
            // must detect.
            using (var zip = new ZipOutputStream(file.Create()) { Password = "secret" })
            {
                zip.PutNextEntry(new ZipEntry("check.xml"));
                zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            Assert.True(file.IsPasswordProtected());
            file.Directory.Delete(true);
        }
    }
}
