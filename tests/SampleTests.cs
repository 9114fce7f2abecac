/*
 * Runs the sample commands. A capture writes one instant picture and four calibration pictures,
 * then opens the folder through explorer.exe. The input samples validate typed text and read
 * dropdown choices. The capture test puts a shell script named explorer.exe first on PATH, and it
 * restores PATH and deletes its folders whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using IOPath = System.IO.Path;

public class SampleTests
{
    [Fact]
    public void CaptureWritesTheFourCalibrationPicturesThenShowsTheFolder()
    {
        string folder = IOPath.Combine(IOPath.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N"));
        string bin = folder + "-bin";
        Directory.CreateDirectory(bin);
        // An explorer that notes which folder it was asked to show.
        File.WriteAllText(IOPath.Combine(bin, "explorer.exe"), $"#!/bin/sh\nprintf '%s' \"$1\" > '{bin}/shown'\n");
        // The script must be executable for the process to start it.
        File.SetUnixFileMode(IOPath.Combine(bin, "explorer.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Prepended so that this explorer.exe is found before any other.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            var session = new Session();
            session.Do($"capture {folder}");
            Assert.True(File.Exists(IOPath.Combine(folder, "Instant.png")));
            CharacterVisualSide character = session.Scene.previewCharacter;
            var seen = new HashSet<string>();
            string setUp = null;
            for (int frame = 0; frame < 70; frame++)
            {
                session.Do("wait 0.0166667");
                // Each picture is taken a quarter second after the character was set to its side,
                // with or without the calibration controller.
                foreach (string file in Directory.GetFiles(folder, "Calibration_*.png").Where(seen.Add))
                {
                    Assert.Equal(setUp, IOPath.GetFileName(file));
                }
                // The name is noted after the check, so a picture that appears in a frame is
                // matched against the side set in the frame before.
                setUp = "Calibration_" + (character.IsLeftSide() ? "L" : "R") + (character.IsCalibration() ? "P" : "") + ".png";
            }
            string[] names = { "Calibration_L.png", "Calibration_LP.png", "Calibration_R.png", "Calibration_RP.png", "Instant.png" };
            // Ordinal order puts "Calibration_L.png" before "Calibration_LP.png", because '.'
            // sorts before 'P'.
            Assert.Equal(names, Directory.GetFiles(folder).Select(IOPath.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            byte[] png = File.ReadAllBytes(IOPath.Combine(folder, "Calibration_LP.png"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // The width and height are the big-endian 32-bit values of the PNG header chunk at
            // bytes 16 and 20, here 256 by 192.
            Assert.Equal((256, 192), ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]));
            // The note is written by a separate process, so the test polls for up to two seconds.
            for (int i = 0; i < 100 && !File.Exists(IOPath.Combine(bin, "shown")); i++)
            {
                Thread.Sleep(20);
            }
            // The folder is passed with a trailing separator and with backslashes.
            Assert.Equal((folder + "/").Replace("/", "\\"), File.ReadAllText(IOPath.Combine(bin, "shown")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(folder, true);
            Directory.Delete(bin, true);
        }
    }

    [Fact]
    public void InputSamplesValidateTypingAndReadTheDropdowns()
    {
        var session = new Session();
        // Carriage returns are removed so the output compares the same whatever the line ending.
        Assert.Equal("(555) 123-4567\n12\n", session.Do("validate phone 5551234567", "validate digit 1x2").Replace("\r", ""));
        Assert.Equal("Selected values:\n2 - 0\n", session.Do("dropdown 2 0").Replace("\r", ""));
        // A choice of -1 means no selection and prints the error.
        Assert.Equal("Error: Please make a selection\n", session.Do("dropdown 1 -1").Replace("\r", ""));
    }
}
