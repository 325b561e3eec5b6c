/*
 * Checks the named-pipe pair: a PipeServer answers each exchange with whatever its callback
 * returns at that moment, and a PipeClient follows it. Each test uses a fresh pipe name so that
 * runs cannot collide.
 */
using System;
using Scout.Common14;
using Scout.Common14.IPC;
using Xunit;

namespace Scout.Tests
{
    public class PipeTests
    {
        [Fact]
        public void ClientFollowsWhatTheServerServes()
        {
            var key = "restock.posadapter.test-" + Guid.NewGuid();
            var served = new WorkerInfo { Status = "PairingKeyConfiguration" };
            var read = new WorkerInfo();
            // The callback closes over served, so assigning that variable later changes what the
            // next exchange sends.
            var server = new PipeServer<WorkerInfo>(key, () => served);
            var client = new PipeClient<WorkerInfo>(key, () => read);
            server.Start();
            client.Start();
            try
            {
                // read is never reassigned, so this wait passes only if the client writes into the
                // object its callback returns.
                WorkerTests.WaitFor(() => read.Status == "PairingKeyConfiguration", 20);
                served = new WorkerInfo { Status = "EnvironmentAnalysis" };
                WorkerTests.WaitFor(() => read.Status == "EnvironmentAnalysis", 20);
                Assert.NotNull(server.LastWrite);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void ServerStoppedWhileItWaitsForAClientServesNoMore()
        {
            var key = "restock.posadapter.test-" + Guid.NewGuid();
            var served = 0;
            var server = new PipeServer<WorkerInfo>(key, () => { served++; return new WorkerInfo(); });
            var client = new PipeClient<WorkerInfo>(key, () => new WorkerInfo());
            server.Start();
            // The half-second pause lets the server reach its wait for a client before it is
            // stopped.
            System.Threading.Thread.Sleep(500);
            server.Stop();
            client.Start();
            try
            {
                // The exchange under way ends; no other follows.
                WorkerTests.WaitFor(() => served > 0, 20);
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(1, served);
            }
            finally
            {
                client.Stop();
            }
        }
    }
}
