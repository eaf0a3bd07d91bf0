using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Aml.Editor.IPC
{
    /// <summary>
    /// The editor's end of the channel to the program that started it. That program passes the
    /// connection marker followed by its client and server channel paths on the command line and
    /// listens on a named pipe at the server path. The editor connects to it and writes its
    /// greeting as the first line; from then on each line the program writes is a
    /// <see cref="SendMessage"/> and each line the editor answers is a <see cref="ResponseMessage"/>,
    /// both as JSON with the command types by name.
    /// </summary>
    public class CommunicationChannel
    {
        /// <summary>
        /// The command line argument that is followed by the client and the server channel path.
        /// </summary>
        private const string ConnectionMarker = "--connection";

        private const int ConnectTimeout = 5000;

        /// <summary>
        /// Windows pipe paths start with this prefix, which the pipe stream adds itself.
        /// </summary>
        private const string PipePathPrefix = @"\\.\pipe\";

        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly string _greeting;

        private readonly object _writeLock = new object();

        private volatile bool _closed;

        private NamedPipeClientStream _pipe;

        private StreamWriter _writer;

        public CommunicationChannel(string greeting)
        {
            _greeting = greeting;
        }

        public bool IsConnected => !_closed && _pipe?.IsConnected == true;

        public static bool IsConnectionString(string argument)
        {
            return string.Equals(argument, ConnectionMarker, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Connects to the pipe at the given path on a background thread, writes the greeting and
        /// reads the messages there, handing each to messageReceived. terminated is called when the
        /// pipe cannot be reached or the other end closes it, but not after <see cref="Close"/>.
        /// </summary>
        public void ConnectToPipe(string pipePath, Action<SendMessage> messageReceived, Action terminated)
        {
            var pipeName = pipePath.StartsWith(PipePathPrefix, StringComparison.OrdinalIgnoreCase)
                ? pipePath.Substring(PipePathPrefix.Length)
                : pipePath;
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            new Thread(() => Run(messageReceived, terminated)) { IsBackground = true, Name = nameof(CommunicationChannel) }.Start();
        }

        public void SendResponse(ResponseMessage message)
        {
            WriteLine(JsonSerializer.Serialize(message, SerializerOptions));
        }

        public void Close()
        {
            _closed = true;
            _pipe?.Dispose();
        }

        /// <summary>
        /// A line that is no message is skipped.
        /// </summary>
        private void Run(Action<SendMessage> messageReceived, Action terminated)
        {
            try
            {
                _pipe.Connect(ConnectTimeout);
                var encoding = new UTF8Encoding(false);
                _writer = new StreamWriter(_pipe, encoding) { AutoFlush = true };
                var reader = new StreamReader(_pipe, encoding);
                WriteLine(_greeting);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    SendMessage message;
                    try
                    {
                        message = JsonSerializer.Deserialize<SendMessage>(line, SerializerOptions);
                    }
                    catch (JsonException)
                    {
                        continue;
                    }

                    if (message != null)
                    {
                        messageReceived(message);
                    }
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is ObjectDisposedException)
            {
                // The pipe could not be reached, broke or was closed; each ends the channel.
            }

            if (!_closed)
            {
                terminated();
            }
        }

        /// <summary>
        /// A line written after the other end went away is lost; the reading thread reports the
        /// end of the channel.
        /// </summary>
        private void WriteLine(string line)
        {
            lock (_writeLock)
            {
                try
                {
                    _writer.WriteLine(line);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // The other end is gone; Read calls terminated.
                }
            }
        }
    }
}
