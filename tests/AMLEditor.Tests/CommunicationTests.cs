using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Serialization;
using Aml.Editor.IPC;
using Aml.Editor.ViewModels.Communication;

namespace AMLEditor.Tests;

/// <summary>
/// The channel to the program that starts the editor with the connection marker: that program
/// listens on the server path, the editor connects, greets, and answers each command line.
/// </summary>
public class CommunicationTests
{
    private static readonly JsonSerializerOptions Options = new() { Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// Plays the starting program: listens, reads the greeting, sends one command and reads the
    /// answer. The editor's end is built as App builds it, with the server path first, and
    /// answers through the handler as the main window does.
    /// </summary>
    private static async Task<(string Greeting, ResponseMessage Answer)> Exchange(EditorCommand command, Action<CommunicationViewModel, EditorCommand> answer)
    {
        var serverPath = Path.Combine(Path.GetTempPath(), $"aml-editor-{Guid.NewGuid():N}");
        using var server = new NamedPipeServerStream(serverPath, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var connected = server.WaitForConnectionAsync();
        var editor = new CommunicationViewModel(serverPath, "client");
        editor.DataReceived += (sender, e) => answer((CommunicationViewModel)sender, e.Message.Command);
        try
        {
            editor.Connect();
            await connected.WaitAsync(TimeSpan.FromSeconds(10));
            var reader = new StreamReader(server);
            var writer = new StreamWriter(server) { AutoFlush = true };
            var greeting = await reader.ReadLineAsync();
            Assert.True(editor.IsConnected);
            await writer.WriteLineAsync(JsonSerializer.Serialize(new SendMessage { Command = command }, Options));
            var line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
            return (greeting, JsonSerializer.Deserialize<ResponseMessage>(line, Options));
        }
        finally
        {
            // Closed before the server end goes, so the editor does not report a lost channel.
            editor.Close();
        }
    }

    [Fact]
    public async Task CommandReachesTheEditorAndItsAnswerComesBack()
    {
        var (greeting, answer) = await Exchange(new EditorCommand { CommandType = EditorComandEnum.SelectPath, Arguments = "Plant/Motor" },
            (editor, command) => editor.SendReply(command, null, true));

        Assert.Equal("AutomationML Editor connected.", greeting);
        Assert.True(answer.Success);
        Assert.Equal(EditorComandEnum.SelectPath, answer.Command.CommandType);
        Assert.Equal("Plant/Motor", answer.Command.Arguments);
    }

    [Fact]
    public async Task CommandWithoutArgumentsIsRefused()
    {
        var (_, answer) = await Exchange(new EditorCommand { CommandType = EditorComandEnum.ExpandByID },
            (editor, command) => editor.CanCommunicate(command));

        Assert.False(answer.Success);
        Assert.Equal("arguments missing", answer.ErrorMessage);
    }
}
