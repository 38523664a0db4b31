/*
 * Builds plain-text reports of the runtime's garbage collector settings, collection counts and
 * memory figures. There are also helpers that force a full collection or print a short snapshot to
 * the console. Each report method fills its own StringBuilder and returns the text, and shares no
 * state with the other. The detailed report calls GetSOHSize, which triggers collections, so the
 * counts it prints afterwards include those collections.
 */
using System.Runtime;
using System.Text;
using System.Runtime.InteropServices;

namespace Seldalia.Utilities
{
    public class GCConfigAnalyzer
    {
        public static string AnalyzeCurrentGCConfig()
        {
            var sb = new StringBuilder();

            sb.AppendLine("GC Configuration Analysis");
            sb.AppendLine("=======================");

            // Server GC
            sb.AppendLine($"GC Mode: {(GCSettings.IsServerGC ? "Server" : "Workstation")}");

            // Concurrent/Background GC
            sb.AppendLine($"Concurrent GC: {(GCSettings.LatencyMode == GCLatencyMode.Batch ? "Disabled" : "Enabled")}");

            // Latency mode
            sb.AppendLine($"Latency Mode: {GCSettings.LatencyMode}");

            // GC Setting for LOH compaction
            sb.AppendLine($"LOH Compaction Mode: {GCSettings.LargeObjectHeapCompactionMode}");

            // Generation info
            sb.AppendLine("\nGeneration Statistics:");
            sb.AppendLine($"Generation 0 Collections: {GC.CollectionCount(0)}");
            sb.AppendLine($"Generation 1 Collections: {GC.CollectionCount(1)}");
            sb.AppendLine($"Generation 2 Collections: {GC.CollectionCount(2)}");

            // Memory info
            sb.AppendLine("\nMemory Usage:");
            // The long value is divided as an integer before formatting, so the decimals always
            // print as zero. For example, 1,572,864 bytes shows as 1.00.
            sb.AppendLine($"Total Memory: {GC.GetTotalMemory(false) / 1024 / 1024:N2} MB");
            sb.AppendLine($"Maximum Generation: {GC.MaxGeneration}");

            // Check runtime configuration
            sb.AppendLine("\nGC Configuration Limits:");
            // If the memory info call throws anything, a fixed placeholder line is written
            // instead.
            try
            {
                var gcConfigValues = GC.GetGCMemoryInfo();
                sb.AppendLine($"Total Available Memory: {gcConfigValues.TotalAvailableMemoryBytes / 1024 / 1024:N2} MB");
            }
            catch
            {
                sb.AppendLine("Total Available Memory: Not available");
            }

            return sb.ToString();
        }

        public static string GetDetailedGCConfiguration()
        {
            var sb = new StringBuilder();

            // Start with basic GC information
            sb.AppendLine("=== Detailed GC Configuration Analysis ===\n");

            // Runtime environment
            sb.AppendLine("Runtime Environment:");
            sb.AppendLine($"Process Bitness: {(Environment.Is64BitProcess ? "64-bit" : "32-bit")}");
            sb.AppendLine($"OS: {RuntimeInformation.OSDescription}");
            sb.AppendLine($"Framework: {RuntimeInformation.FrameworkDescription}");

            // GC Settings
            sb.AppendLine("\nCore GC Settings:");
            sb.AppendLine($"Server GC: {(GCSettings.IsServerGC ? "Enabled" : "Disabled")}");

            // Number of heaps
            if (GCSettings.IsServerGC)
            {
                // The heap count shown is the processor count. It is only printed under server GC.
                sb.AppendLine($"Number of heaps: {GetProcessorCount()}");
            }

            // Concurrent GC
            sb.AppendLine($"Concurrent GC: {(GCSettings.LatencyMode == GCLatencyMode.Batch ? "Disabled" : "Enabled")}");

            // Latency mode
            sb.AppendLine($"Latency Mode: {GCSettings.LatencyMode}");

            // LOH compaction
            sb.AppendLine($"LOH Compaction Mode: {GCSettings.LargeObjectHeapCompactionMode}");

            // Memory settings
            sb.AppendLine("\nMemory Configuration:");
            // Unlike AnalyzeCurrentGCConfig, this call is not wrapped in a try block, so any
            // exception reaches the caller.
            var gcMemoryInfo = GC.GetGCMemoryInfo();
            sb.AppendLine($"Total Available Memory: {gcMemoryInfo.TotalAvailableMemoryBytes / 1024 / 1024:N2} MB");
            sb.AppendLine($"High Memory Load Threshold: {gcMemoryInfo.HighMemoryLoadThresholdBytes / 1024 / 1024:N2} MB");
            sb.AppendLine($"Memory Load: {gcMemoryInfo.MemoryLoadBytes / 1024 / 1024:N2} MB");

            // Heap details
            sb.AppendLine("\nHeap Details:");
            sb.AppendLine($"Heaps: {(GCSettings.IsServerGC ? "Per-processor heaps" : "Single heap")}");
            // This call forces collections before the figure is read.
            sb.AppendLine($"Small Object Heap (SOH) used: {GetSOHSize() / 1024 / 1024:N2} MB");
            // A fixed constant that is printed as-is, not read from the runtime.
            sb.AppendLine($"Large Object Heap (LOH) threshold: {85000:N0} bytes");

            // Environment variables that might affect GC
            sb.AppendLine("\nEnvironment Variables Affecting GC:");
            var gcVars = new[] {
            "COMPlus_gcServer",
            "COMPlus_gcConcurrent",
            "COMPlus_GCLatencyLevel",
            "COMPlus_GCHeapCount",
            "COMPlus_GCNoAffinitize"
        };

            foreach (var varName in gcVars)
            {
                var value = Environment.GetEnvironmentVariable(varName);
                // Only variables set to a non-empty value are listed. If none is set, only the
                // heading appears.
                if (!string.IsNullOrEmpty(value))
                {
                    sb.AppendLine($"{varName}: {value}");
                }
            }

            // Get current GC statistics
            sb.AppendLine("\nCurrent GC Status:");
            sb.AppendLine($"Total Memory: {GC.GetTotalMemory(false) / 1024 / 1024:N2} MB");
            sb.AppendLine($"Maximum Generation: {GC.MaxGeneration}");
            sb.AppendLine($"Generation 0 Collections: {GC.CollectionCount(0)}");
            sb.AppendLine($"Generation 1 Collections: {GC.CollectionCount(1)}");
            sb.AppendLine($"Generation 2 Collections: {GC.CollectionCount(2)}");

            return sb.ToString();
        }

        // Helper method to get SOH size
        private static long GetSOHSize()
        {
            // Force a collection to ensure more accurate measurement
            GC.Collect();
            // Passing true makes GetTotalMemory wait for a collection before it measures. This
            // comes after the explicit GC.Collect, so the figure is the whole managed heap after
            // two rounds of collection.
            return GC.GetTotalMemory(true);  // true forces garbage collection before measurement
        }

        // Helper method to get processor count
        private static int GetProcessorCount()
        {
            return Environment.ProcessorCount;
        }

        // Method to force collection and wait for finalizers
        public static void ForceCollection()
        {
            GC.Collect();
            // Finalizers run only after the first collection, and the objects they release become
            // reclaimable only in the second.
            GC.WaitForPendingFinalizers();
            GC.Collect();  // Second collection to clean up finalizer objects
        }

        // Method to take a memory snapshot
        public static void TakeMemorySnapshot(string label)
        {
            // Writes straight to the console, unlike the report methods, which return a string.
            Console.WriteLine($"\nMemory Snapshot - {label}");
            Console.WriteLine($"Current Memory Usage: {GC.GetTotalMemory(false) / 1024 / 1024:N2} MB");
            Console.WriteLine($"Gen 0 Collections: {GC.CollectionCount(0)}");
            Console.WriteLine($"Gen 1 Collections: {GC.CollectionCount(1)}");
            Console.WriteLine($"Gen 2 Collections: {GC.CollectionCount(2)}");
        }
    }
}
