// Stand-in for the video encoder of the viewer's native scene library: pipes raw RGB frames to the ffmpeg program.
using System;
using System.Diagnostics;
using System.Text;

namespace selratia
{
    /// <summary>
    /// Start launches ffmpeg reading raw RGB24 frames from standard input; Add writes each frame of
    /// exactly width×height×3 bytes; End closes input, waits, and puts ffmpeg's error log into
    /// Error on nonzero exit.
    /// </summary>
    internal class Video
    {
        Process ffmpeg;
        int frameSize;
        readonly StringBuilder log = new StringBuilder();
        public string Error = "";

        public bool Start(CbVideoConfig cfg)
        {
            frameSize = cfg.width * cfg.height * 3;
            var info = new ProcessStartInfo("ffmpeg",
                $"-y -loglevel error -f rawvideo -pix_fmt rgb24 -s {cfg.width}x{cfg.height} -r {cfg.fps} -i - -c:v libvpx -b:v 0 -crf 30 -pix_fmt yuv420p \"{cfg.outputFile}\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, CreateNoWindow = true };
            try
            {
                ffmpeg = Process.Start(info);
                ffmpeg.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
                ffmpeg.BeginErrorReadLine();
                return true;
            }
            catch (Exception e)
            {
                Error = "Cannot start ffmpeg: " + e.Message;
                ffmpeg = null;
                return false;
            }
        }

        public bool Add(byte[] rgb)
        {
            if (ffmpeg == null)
                return false;
            if (rgb.Length != frameSize)
            {
                Error = $"Frame of {rgb.Length} bytes, expected {frameSize}";
                return false;
            }
            try
            {
                ffmpeg.StandardInput.BaseStream.Write(rgb, 0, rgb.Length);
                return true;
            }
            catch (Exception e)
            {
                lock (log) Error = "ffmpeg stopped: " + e.Message + " " + log;
                return false;
            }
        }

        public void End()
        {
            if (ffmpeg == null)
                return;
            try { ffmpeg.StandardInput.Close(); } catch (Exception) { }
            ffmpeg.WaitForExit();
            if (ffmpeg.ExitCode != 0)
                lock (log) Error = "ffmpeg failed: " + log;
            ffmpeg.Dispose();
            ffmpeg = null;
        }
    }
}
