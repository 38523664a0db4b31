/*
 * Loads files embedded in this assembly as manifest resources and returns each as a
 * SeldaliaResource holding a name and a full byte copy. GetData looks up one file under the data
 * folder by name, Data calls it with the three fixed file names the default readers use, and
 * ListByMarker gathers every resource whose name contains a given marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace Seldalia.SharedResources;

public static class SharedResourceManager {
  public static SeldaliaResource GetData(string fileName) {
    var assembly = typeof(SharedResourceManager).Assembly;
    // Passing the type scopes the lookup by its namespace, so "countries.binz" resolves to
    // Seldalia.SharedResources.data.countries.binz.
    Stream? stream = assembly.GetManifestResourceStream(typeof(SharedResourceManager), "data." + fileName);
    if (stream == null) {
      throw new Exception("Could not find embedded resource data." + fileName + " in assmbly " + assembly.FullName);
    }

    using (var mem = new MemoryStream()) {
      stream.CopyTo(mem);

      return new SeldaliaResource {
        Name = fileName,
        Bytes = mem.ToArray()
      };
    }
  }


  private static List<SeldaliaResource> ListByMarker(string marker) {
    var files = new List<SeldaliaResource>();
    var assembly = typeof(SharedResourceManager).Assembly;
    // With no matching names the returned list is empty; a name that yields no stream throws
    // instead.
    foreach (var name in assembly.GetManifestResourceNames().Where(r => r.Contains(marker)).ToList()) {
      // fairly minimal attempts to read all files
      Stream? stream = assembly.GetManifestResourceStream(name);
      if (stream == null) {
        throw new Exception("Could not find embedded resource " + name + " in assmbly " + assembly.FullName);
      }

      using (var mem = new MemoryStream()) {
        stream.CopyTo(mem);
        // The name is cut after the first match of the marker; for example, marker "data." on
        // "Seldalia.SharedResources.data.vatex.binz" gives "vatex.binz".
        var fileName = name.Substring(name.IndexOf(marker, StringComparison.InvariantCulture) + marker.Length);
        files.Add(new SeldaliaResource {
          Name = fileName,
          Bytes = mem.ToArray()
        });
      }
    }

    return files;
  }

  #region Built-In

  public static class Data {
    public static SeldaliaResource GetMeasurements() { return SharedResourceManager.GetData("measurements.binz"); }
    public static SeldaliaResource GetVatex() { return SharedResourceManager.GetData("vatex.binz"); }
    public static SeldaliaResource GetCountries() { return SharedResourceManager.GetData("countries.binz"); }
  }

  #endregion
}

public class SeldaliaResource {
  public required string Name { get; set; }
  public required byte[] Bytes { get; set; }
}
