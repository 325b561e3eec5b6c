/*
 * Reads JSON lines from a named pipe as a client and copies each new line into the shared data
 * object. Before connecting it checks whether the pipe is available, and when no server is there
 * it resets the data to a default T. Its disconnect hook does nothing, so the connection stays
 * open across rounds and each tick reads the next line the server sends.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;

namespace Scout.Common14.IPC
{
    public class PipeClient<T> : PipeBase<NamedPipeClientStream, StreamReader, T>
        where T : class, new()
    {
        /// <summary>
        /// UTC time of the last ReadLine that returned; outside Unix this includes a null line.
        /// </summary>
        public DateTime? LastRead { get; private set; }
        public PipeClient(string key, Func<T> connector) : base(key, connector) { }
        protected override NamedPipeClientStream Pipe_Instantiate(string key)
        {
            // Local machine, read-only, asynchronous handle.
            return new NamedPipeClientStream(".", key, PipeDirection.In, PipeOptions.Asynchronous);
        }
        protected override StreamReader Facilitator_Instantiate(NamedPipeClientStream pipe)
        {
            return new StreamReader(pipe);
        }
        protected override void Facilitator_Trash(StreamReader facilitator)
        {
            facilitator.Close();
            facilitator.Dispose();
        }
        protected override void Pipe_Connect(NamedPipeClientStream pipe)
        {
            var pipeIsAvailable = false;
            try
            {
                // Zero timeout, so this only checks availability; a thrown exception counts as
                // unavailable.
                pipeIsAvailable = Win32.WaitNamedPipe(@"\\.\pipe\" + this.Key, 0);
            }
            catch (Exception)
            {
                pipeIsAvailable = false;
            }
            if (pipeIsAvailable)
            {
                // Waits up to 2000 ms, and a TimeoutException leaves the pipe for the base class
                // to retry. When the pipe is unavailable nothing is called and the base class sees
                // an unconnected pipe.
                pipe.Connect(2000);
            }
        }
        protected override void Pipe_OnConnectFailure(NamedPipeClientStream pipe, T data)
        {
            Erase(data);
        }
        protected override void Pipe_Disconnect(NamedPipeClientStream pipe) { }
        protected override void Pipe_Trash(NamedPipeClientStream pipe)
        {
            if (pipe != null)
            {
                pipe.Close();
                pipe.Dispose();
            }
        }
        protected override void Sync(NamedPipeClientStream pipe, StreamReader facilitator, T data)
        {
            // ReadLine returns null at end of stream, and a null line leaves the data untouched.
            // Under Unix the pipe still reads as connected once the server has gone, so a null
            // line ends the exchange and the next tick connects again.
            var json = facilitator.ReadLine();
            if (json == null && Win32Helper.IsUnix)
            {
                throw new EndOfStreamException();
            }
            this.LastRead = DateTime.UtcNow;
            if (json != null && data != null)
            {
                Sync(json, data);
            }
        }
        protected void Sync(string json, T data)
        {
            // Skips the sentinel and any line equal to the last one applied; otherwise
            // PopulateObject writes the properties in the JSON onto the existing object.
            if (json != NOT_MODIFIED && !String.Equals(json, LastData))
            {
                LastData = json;
                JsonConvert.PopulateObject(json, data);
            }
        }
        protected void Erase(T data)
        {
            // Serializing a fresh T gives the default JSON, so the data returns to defaults; after
            // the first failure, repeated failures are skipped as repeats.
            var json = JsonConvert.SerializeObject(new T());
            Sync(json, data);
        }
    }
}
