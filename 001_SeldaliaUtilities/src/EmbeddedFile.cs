/*
 * Reads resources embedded in an assembly, either given directly or reached through a type that
 * lives in it. Every read goes through GetStream, which builds an EmbeddedFileProvider over the
 * assembly and opens the file at a slash-separated path. The text and byte readers dispose the
 * stream once done, while GetStream hands the open stream to its caller to dispose. ListFiles uses
 * a provider rooted at a sub-namespace to list resource names.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.FileProviders;

namespace Seldalia.Utilities
{
    public static class EmbeddedFile
    {
        public static string ReadString(Type markerType, string path)
        {
            return ReadString(markerType.Assembly, path);
        }

        /// <summary>
        /// Reads embedded resource as text.
        /// </summary>
        public static string ReadString(Assembly asm, string path)
        {
            // Disposing the reader also closes the resource stream under it.
            using var stream = new StreamReader(GetStream(asm, path));
            return stream.ReadToEnd();
        }

        public static Stream GetStream(Type markerType, string path)
        {
            return GetStream(markerType.Assembly, path);
        }

        /// <summary>
        /// Gets an embedded resource as a stream.
        /// </summary>
        public static Stream GetStream(Assembly asm, string path)
        {
            var embeddedFileProvider = new EmbeddedFileProvider(asm);
            var stream = embeddedFileProvider.GetFileInfo(path).CreateReadStream();
            if (stream == null)
            {
                throw new Exception($"Unable to load resource from path '{path}'");
            }

            return stream;
        }

        public static byte[] ReadBytes(Type markerType, string path)
        {
            return ReadBytes(markerType.Assembly, path);
        }

        public static byte[] ReadBytes(Assembly asm, string path)
        {
            using var stream = GetStream(asm, path);
            return stream.ReadFully();
        }

        /// <summary>
        /// Lists embedded files.
        ///
        /// The recommended folder structure is as follows:
        /// <code>
        /// 3rdParty/Resources/Document.docx
        /// 3rdParty/Resources/Image.png
        /// </code>
        ///
        /// Then at runtime you can execute:
        /// <code>
        ///  var files = EmbeddedFile.ListFiles(typeof(Resources).Assembly, "3rdParty/Resources/");
        ///  </code>
        /// </summary>
        public static List<string> ListFiles(Assembly asm, string path)
        {
            // Embedded resource names use dots where folders had slashes, so "3rdParty/Resources/"
            // becomes "3rdParty.Resources", and the provider's base namespace is the assembly name
            // followed by that.
            var assemblyPath = path.TrimEnd('/').Replace("/", ".");

            var embeddedFileProvider = new EmbeddedFileProvider(asm, $"{asm.GetName().Name}.{assemblyPath}");
            var currDir = embeddedFileProvider.GetDirectoryContents("/");

            // Names come back relative to that base namespace, such as "Image.png".
            return currDir.Select(r => r.Name).ToList();
        }
    }
}
