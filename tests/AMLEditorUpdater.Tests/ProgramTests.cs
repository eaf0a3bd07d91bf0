using System.Diagnostics;

namespace AMLEditorUpdater.Tests;

// Starts the built AMLEditorUpdater.exe under mono. Mono keeps its own registry; MONO_REGISTRY_PATH points
// it at a temporary folder, where a test may register an installed editor as the Windows Installer would.
public sealed class ProgramTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("updater").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private Process Start(params string[] args)
    {
        var info = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AMLEditorUpdater.exe"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
        return Process.Start(info)!;
    }

    // A script in the installer's or editor's place that writes its arguments, one a line, to a file. It ends
    // as printf: a process that ends as AMLEditor.exe stays, until it is reaped, a process named AMLEditor,
    // which every updater started meanwhile on this machine waits for.
    private string Script(string name, string output)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, $"#!/bin/sh\nexec printf '%s\\n' \"$@\" > '{output}'\n");
        File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
        return path;
    }

    private static string Finish(Process process)
    {
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(30000));
        return output;
    }

    [Fact]
    public void NoArgumentEndsAtOnce()
    {
        using var process = Start();
        Assert.True(process.WaitForExit(30000));
        Assert.Equal("", process.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void MissingInstallerIsReportedAndEndsWhenInputCloses()
    {
        var installer = Path.Combine(_dir, "missing.msi");
        using var process = Start(installer);
        Assert.Equal($"Installerfile not found at {installer}.", process.StandardOutput.ReadLine());
        Assert.False(process.WaitForExit(500));
        Finish(process);
    }

    [Fact]
    public void InstallerStartsWhenNoEditorIsInstalled()
    {
        var ran = Path.Combine(_dir, "installer.out");
        using var process = Start(Script("setup.msi", ran));
        var output = Finish(process);
        Assert.Contains("Updated version installation started", output);
        Assert.DoesNotContain("uninstallation", output);
        Assert.True(File.Exists(ran));
        Assert.Contains("QuaviFen editor executable not found.", output);
    }

    [Fact]
    public void InstalledEditorReopensTheDocument()
    {
        var editorDir = Directory.CreateDirectory(Path.Combine(_dir, "editor")).FullName;
        var opened = Path.Combine(_dir, "editor.out");
        Script(Path.Combine("editor", "AMLEditor.exe"), opened);
        var key = Directory.CreateDirectory(Path.Combine(_dir, "registry", "LocalMachine", "software", "microsoft",
            "windows", "currentversion", "uninstall", "editor")).FullName;
        File.WriteAllText(Path.Combine(key, "values.xml"),
            $"<values><value name=\"DisplayName\" type=\"string\">QuaviFen Editor</value>" +
            $"<value name=\"InstallLocation\" type=\"string\">{editorDir}</value></values>");
        var document = Path.Combine(_dir, "my plant.aml");

        using var process = Start(Script("setup.msi", Path.Combine(_dir, "installer.out")), document);
        Assert.Contains("QuaviFen editor started.", Finish(process));

        for (var i = 0; i < 100 && !File.Exists(opened); i++)
            Thread.Sleep(100);
        Assert.Equal(document + "\n", File.ReadAllText(opened));
    }
}
