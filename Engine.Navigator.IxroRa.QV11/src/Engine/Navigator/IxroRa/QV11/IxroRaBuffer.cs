/*
 * Receives data from an external writer through a one-shot named pipe. Each read creates a
 * uniquely named inbound pipe server, starts waiting for a connection in the background, and then
 * hands the full pipe path to the WriteDelegate given at construction. When a client connects, a
 * callback runs the caller's reader on the pipe and drains the rest. The callback's outcome
 * reaches the calling thread through a TaskCompletionSource. Every overload routes into
 * Read<TResult>(Func<Stream, TResult>).
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaBuffer
    {
        private const string PipePrefix = @"\\.\pipe\";

        private readonly string _extension;
        private readonly WriteDelegate _writeToPipe;

        private IxroRaBuffer(string extension, WriteDelegate writeToPipe)
        {
            // Empty or whitespace-only extensions become null, so no extension is applied;
            // otherwise the trimmed text is kept, e.g. " xml " becomes "xml".
            _extension = !string.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(extension.Trim()) ? extension.Trim() : null;
            _writeToPipe = writeToPipe;
        }

        public static IxroRaBuffer Write(string extension, WriteDelegate writeToPipe)
        {
            return new IxroRaBuffer(extension, writeToPipe);
        }

        public static IxroRaBuffer Write(WriteDelegate writeToPipe)
        {
            return new IxroRaBuffer(null, writeToPipe);
        }

        public void Read(Action<Stream> readFromStream)
        {
            Read<object>(stream =>
            {
                readFromStream(stream);
                return null;
            });
        }

        public void Read(Action<StreamReader> readFromStreamReader)
        {
            Read<object>(streamReader =>
            {
                readFromStreamReader(streamReader);
                return null;
            });
        }

        public TResult Read<TResult>(Func<Stream, TResult> readFromStream)
        {
            // The name is "QP_" plus an uppercase braced GUID, which holds no dot, so
            // Path.ChangeExtension with "xml" simply appends ".xml".
            var pipeName = "QP_" + Guid.NewGuid().ToString("B").ToUpperInvariant();
            if (_extension != null)
                pipeName = Path.ChangeExtension(pipeName, _extension);
            using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var resultSource = new TaskCompletionSource<TResult>();
                var connection = pipe.BeginWaitForConnection(sync =>
                {
                    var activePipe = (NamedPipeServerStream)sync.AsyncState;

                    try
                    {
                        activePipe.EndWaitForConnection(sync);

                        TResult result;

                        try
                        {
                            result = readFromStream(activePipe);
                        }
                        finally
                        {
                            // Whatever the reader left unread is read and discarded until the
                            // writer closes its end, even when the reader threw; that exception
                            // still propagates afterwards.
                            var buffer = new byte[1024];
                            while (activePipe.Read(buffer, 0, buffer.Length) > 0)
                            {
                            }
                        }

                        // Any failure from connecting, reading or draining lands in the catch and
                        // completes the task with that exception instead.
                        resultSource.TrySetResult(result);
                    }
                    catch (Exception ex)
                    {
                        resultSource.TrySetException(ex);
                    }
                }, pipe);

                // The writer must connect and write before it returns, because the connection
                // state is checked right after.
                var isWritten = _writeToPipe(PipePrefix + pipeName);
                if (!isWritten)
                {
                    // When the writer reports failure, the reader runs on Stream.Null and so sees
                    // an empty stream.
                    return readFromStream(Stream.Null);
                }
                else if (connection.IsCompleted)
                {
                    // Blocks until the callback finishes; a failure set there surfaces from
                    // Task.Result wrapped in an AggregateException.
                    return resultSource.Task.Result;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public TResult Read<TResult>(Func<StreamReader, TResult> readFromStreamReader)
        {
            return Read(stream =>
            {
                if (stream == null)
                {
                    return readFromStreamReader(StreamReader.Null);
                }
                // leaveOpen is true so disposing the reader leaves the pipe open for the drain
                // loop and the outer using block.
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                {
                    return readFromStreamReader(reader);
                }
            });
        }

        public Stream Read()
        {
            return Read(stream =>
            {
                // The data is copied into memory because the pipe is disposed once Read returns;
                // Position is reset so the caller reads from the start.
                MemoryStream memory = new MemoryStream();
                stream.CopyTo(memory);
                memory.Position = 0;
                return memory;
            });
        }

        public delegate bool WriteDelegate(string filename);
    }
}
