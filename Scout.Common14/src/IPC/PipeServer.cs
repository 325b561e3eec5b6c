/*
 * Publishes the shared data object as one JSON line per client connection over an outbound named
 * pipe. Each round blocks until a client connects, then writes and flushes the serialized data. On
 * Windows it also waits until the client has read the line. The base class then disconnects, so
 * the next tick waits for a new connection.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Scout.Common14.IPC
{
    public class PipeServer<T>
        : PipeBase<NamedPipeServerStream, StreamWriter, T>
        where T : class, new()
    {
        /// <summary>
        /// UTC time of the last flushed write.
        /// </summary>
        public DateTime? LastWrite { get; private set; }
        public PipeServer(string key, Func<T> connector) : base(key, connector) { }
        public void Send(T data)
        {
        }
        protected override NamedPipeServerStream Pipe_Instantiate(string key)
        {
            // Unix has neither message mode nor pipe ACLs.
            if (Win32Helper.IsUnix)
            {
                // A single instance in byte mode with 1024-byte buffers.
                return new NamedPipeServerStream(key, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024);
            }
            var pipeSecurity = new PipeSecurity();
            // Any user may read from the pipe and synchronize on it; only the creating user gets
            // full control.
            PipeAccessRule pipeAccessRule = new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null)
              , PipeAccessRights.Read | PipeAccessRights.Synchronize
              , AccessControlType.Allow
            );
            pipeSecurity.AddAccessRule(pipeAccessRule);
            using (var identity = WindowsIdentity.GetCurrent())
            {
                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    identity.User
                  , PipeAccessRights.FullControl
                  , AccessControlType.Allow
                ));
            }
            // Outbound only, at most one instance of this pipe name, message mode and 1024-byte
            // buffers.
            return new NamedPipeServerStream(
                key,
                PipeDirection.Out,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                1024,
                1024,
                pipeSecurity
            );
        }
        protected override StreamWriter Facilitator_Instantiate(NamedPipeServerStream pipe)
        {
            return new StreamWriter(pipe);
        }
        protected override void Facilitator_Trash(StreamWriter facilitator)
        {
            facilitator.Close();
            facilitator.Dispose();
        }
        protected override void Pipe_Connect(NamedPipeServerStream pipe)
        {
            // Blocks the timer thread until a client connects; the timer is stopped meanwhile, so
            // no other tick runs.
            pipe.WaitForConnection();
        }
        /// <summary>
        /// Nothing to do here, because WaitForConnection either returns connected or throws.
        /// </summary>
        protected override void Pipe_OnConnectFailure(NamedPipeServerStream pipe, T data) { }
        protected override void Pipe_Disconnect(NamedPipeServerStream pipe)
        {
            pipe.Disconnect();
        }
        protected override void Pipe_Trash(NamedPipeServerStream pipe)
        {
            if (pipe != null)
            {
                pipe.Close();
                pipe.Dispose();
            }
        }
        protected override void Sync(NamedPipeServerStream pipe, StreamWriter facilitator, T data)
        {
            // The full object is sent every round and the sentinel is never sent, so the client
            // filters repeats by comparing with its own LastData.
            var json = JsonConvert.SerializeObject(data);
            facilitator.WriteLine(json);
            this.LastData = json;
            facilitator.Flush();
            this.LastWrite = DateTime.UtcNow;
            // Waits until the client has read the data before the base class disconnects, so the
            // line is not lost. Unix has no drain.
            if (!Win32Helper.IsUnix)
            {
                pipe.WaitForPipeDrain();
            }
        }
    }
}
