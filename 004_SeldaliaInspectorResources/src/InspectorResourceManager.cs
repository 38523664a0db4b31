using Seldalia.SharedResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Seldalia.InspectorResources;

public class InspectorResourceManager
{
    /// <summary>
    /// List certificates from inspector resources
    /// </summary>
    public static List<SeldaliaResource> GetCertificates()
    {
        return ListByMarker("certs.");
    }

    /// <summary>
    /// List ADS files from inspector resources
    /// </summary>
    public static List<SeldaliaResource> GetAds()
    {
        return ListByMarker("ads.");
    }

    /// <summary>
    /// Helper method to list resources by marker
    /// </summary>
    private static List<SeldaliaResource> ListByMarker(string marker)
    {
        // Initialize the list to store the resources
        List<SeldaliaResource> results = new List<SeldaliaResource>();

        // Get the assembly
        Assembly assembly = typeof(InspectorResourceManager).Assembly;

        // Get the list of embedded resources that match the path
        List<string> resources = assembly.GetManifestResourceNames().Where((r) => r.Contains(marker)).ToList();
        // A resource name matches if the marker appears anywhere in it, and the name is cut after
        // its first occurrence. For example, "Seldalia.InspectorResources.certs.root.pem" becomes
        // "root.pem". Subfolders stay as dot-separated parts of the name.
        foreach (string resource in resources)
        {
            // Get the resource stream
            Stream? resourceStream = assembly.GetManifestResourceStream(resource);
            // A name was just listed by the same assembly, so a null stream throws instead of
            // being skipped.
            if (resourceStream == null)
                throw new Exception("Could not find embedded resource " + resource + " in assmbly " + assembly.FullName);

            // Copy the resource to a MemoryStream
            using (MemoryStream ms = new MemoryStream())
            {
                // Reads the whole resource into memory, so each entry holds its full byte array.
                resourceStream.CopyTo(ms);

                // Get the name of the file relative to the marker
                string name = resource.Substring(resource.IndexOf(marker, StringComparison.InvariantCulture) + marker.Length);

                // Add the resource to the results
                results.Add(new SeldaliaResource
                {
                    Name = name,
                    Bytes = ms.ToArray()
                });
            }
        }


        // Follows manifest order, and is empty when nothing matches.
        return results;
    }
}
