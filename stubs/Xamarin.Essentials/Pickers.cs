// Stand-in for Xamarin.Essentials MediaPicker, FilePicker and the file types they use, written from the
// app's calls. The host has no camera or gallery: a photo or file is a file whose path the host gives.
// Each pick writes one prompt line to Console.Out and reads exactly one line from Console.In; an empty
// line, end of input or a path to no file means cancelled (null). PickMultipleAsync takes the paths on
// that one line separated by '|'. The accepted file types are shown in the prompt, not enforced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            FileName = Path.GetFileName(fullPath);
        }

        /// <summary>
        /// Unlike the FileBase in Xamarin.Essentials, this one has no ContentType.
        /// </summary>
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase { public FileResult(string fullPath) : base(fullPath) { } }
    public class ReadOnlyFile : FileBase { public ReadOnlyFile(string fullPath) : base(fullPath) { } }

    public class MediaPickerOptions { public string Title { get; set; } }

    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> values;
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { values = fileTypes; }
        FilePickerFileType(params string[] types) : this(new Dictionary<DevicePlatform, IEnumerable<string>> { { DevicePlatform.Android, types } }) { }

        public static FilePickerFileType Images { get; } = new FilePickerFileType("image/*");
        public static FilePickerFileType Videos { get; } = new FilePickerFileType("video/*");
        public static FilePickerFileType Png { get; } = new FilePickerFileType("image/png");
        public static FilePickerFileType Jpeg { get; } = new FilePickerFileType("image/jpeg");
        public static FilePickerFileType Pdf { get; } = new FilePickerFileType("application/pdf");

        public override string ToString() => string.Join(",", values.Values.SelectMany(v => v ?? Enumerable.Empty<string>()).Distinct());
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    internal static class HostPick
    {
        /// <summary>Writes the prompt, reads one line and returns the existing files it names (empty = cancelled).</summary>
        internal static List<FileResult> Ask(string tag, string title, string question, bool many)
        {
            Console.Out.WriteLine($"[{tag}] {(string.IsNullOrEmpty(title) ? "" : title + " - ")}{question} (empty line = cancel)");
            var line = Console.In.ReadLine();
            var found = new List<FileResult>();
            foreach (var part in (line ?? "").Split(many ? '|' : '\n'))
            {
                var path = part.Trim().Trim('"');
                if (path.Length == 0) continue;
                path = Path.GetFullPath(path);
                if (File.Exists(path)) found.Add(new FileResult(path));
                else Console.Out.WriteLine($"[{tag}] no such file: {path}");
            }
            return found;
        }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(HostPick.Ask("photos", options?.Title, "photo file path?", false).FirstOrDefault());

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(HostPick.Ask("camera", options?.Title, "photo file path?", false).FirstOrDefault());
    }

    public static class FilePicker
    {
        static string Question(PickOptions options, string what) =>
            what + (options?.FileTypes == null ? "" : $" (types: {options.FileTypes})");

        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(HostPick.Ask("file", options?.PickerTitle, Question(options, "file path?"), false).FirstOrDefault());

        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var files = HostPick.Ask("files", options?.PickerTitle, Question(options, "file paths separated by '|'?"), true);
            return Task.FromResult<IEnumerable<FileResult>>(files.Count == 0 ? null : files);
        }
    }
}
