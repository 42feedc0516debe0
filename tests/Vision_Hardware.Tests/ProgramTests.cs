/*
 * Starts Program.Main on a background thread after writing a sensors file and pointing
 * HARDWARE_SENSORS at it, then checks the report Main leaves in the shared memory named
 * Global\Temperature_Memory. Every test reads that memory through Report, which polls until the
 * wanted text appears. One test rewrites the file to see a new reading arrive, one starts Main
 * again to see it return while the first keeps running, and one calls Win32Mess.Init directly.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Text;
using System.Threading;
using OpenHardwareMonitor;
using Xunit;

namespace Vision_Hardware.Tests
{
    // Main runs once for the test process: the named mutex and memory are seen only inside it under Mono.
    public class ProgramTests
    {
        private static readonly string SensorsFile = Path.Combine(Path.GetTempPath(), "Vision_Hardware.Tests.sensors.txt");
        /// <summary>
        /// As a static initialiser this runs when the class is first used, before whichever test
        /// comes first, and never again.
        /// </summary>
        private static readonly Thread Running = Start();

        private static Thread Start()
        {
            WriteSensors("43");
            Environment.SetEnvironmentVariable("HARDWARE_SENSORS", SensorsFile);
            // Main does not return while it is the running instance, as the second-instance test
            // checks, so a background thread keeps it from holding the process open.
            Thread thread = new Thread(() => RunMain()) { IsBackground = true };
            thread.Start();
            return thread;
        }

        private static void RunMain()
        {
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        private static void WriteSensors(string core2)
        {
            File.WriteAllText(SensorsFile + ".new",
                "CPU\tIntel Core i5\tTemperature\tCPU Core #1\t41\n" +
                "CPU\tIntel Core i5\tTemperature\tCPU Core #2\t" + core2 + "\n" +
                "CPU\tIntel Core i5\tLoad\tCPU Total\t12.6\n" +
                "HDD\tSSD\tTemperature\tTemperature\t35\n" +
                "HDD\tSSD\tLoad\tUsed Space\t47.2\n" +
                "GpuNvidia\tGTX 970\tTemperature\tGPU Core\t52\n" +
                "GpuNvidia\tGTX 970\tControl\tGPU Fan\t30\n" +
                "GpuNvidia\tGTX 970\tLoad\tGPU Core\t8\n" +
                "Mainboard\tB85M\tTemperature\tTemperature #1\t38\n" +
                "Mainboard\tB85M\tFan\tFan #1\t1200\n" +
                "RAM\tMemory\tLoad\tMemory\t33.4\n" +
                "CPU\tXeon\tTemperature\tCPU Core #1\t40\n" +
                "HDD\tHDD\tLoad\tUsed Space\t60\n" +
                "GpuAti\tRadeon\tTemperature\tGPU Core\t60\n");
            // The new text is written beside the real file and swapped in so Main never reads half
            // a file; File.Replace needs the target to exist and File.Move needs it absent, hence
            // both branches.
            if (File.Exists(SensorsFile))
                File.Replace(SensorsFile + ".new", SensorsFile, null);
            else
                File.Move(SensorsFile + ".new", SensorsFile);
        }

        // The first report that holds the text, or the last one read when none does within ten seconds.
        private static string Report(string expected)
        {
            string report = "";
            // Up to 100 tries 100 ms apart make the ten seconds; an empty expected text matches at
            // once and returns an empty report.
            for (int i = 0; i < 100 && !report.Contains(expected); i++)
            {
                Thread.Sleep(100);
                try
                {
                    // Until Main has created the mapping, opening it throws FileNotFoundException,
                    // which is swallowed so polling goes on.
                    using (MemoryMappedFile memory = MemoryMappedFile.OpenExisting("Global\\Temperature_Memory"))
                    using (MemoryMappedViewStream view = memory.CreateViewStream(0, 5120))
                    {
                        byte[] data = new byte[5120];
                        view.Read(data, 0, data.Length);
                        report = Encoding.Default.GetString(data).TrimEnd('\0');
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
            return report;
        }

        [Fact]
        public void WritesTheReportOfEverySection()
        {
            // Loads are rounded, not cut: 12.6 gives 13% and 47.2 gives 47%; the Xeon and Radeon
            // lines, though last in the file, come second in their sections.
            Assert.Equal(
                "CPU_START:\nCPU_NAME1Intel Core i5.|\nCPU Core #1:41℃\nCPU Core #2:43℃\nTotal Load:13%\nCPU_COER_SIZE:2.|\nCPU_SIZE:1.|\nCPU_END\n\n" +
                "CPU_START:\nCPU_NAME2Xeon.|\nCPU Core #1:40℃\nCPU_COER_SIZE:1.|\nCPU_SIZE:2.|\nCPU_END\n\n" +
                "HDD_START\nHDD_NAME1SSD.|\nHDDTT135℃\nHDDTotalLoad147%\nHDD_SIZE1.|\nHDD_END\n\n" +
                "HDD_START\nHDD_NAME2HDD.|\nHDDTotalLoad260%\nHDD_SIZE2.|\nHDD_END\n\n" +
                "VGA_START\nVGA_NAME1GTX 970.|\nGPU_Core::52.|\nFAN:30%\nGPUTotalLoad:8%\nVGA_SIZE1.|\nVGA_END\n\n" +
                "VGA_START\nVGA_NAME2Radeon.|\nGPU_Core::60.|\nVGA_SIZE2.|\nVGA_END\n\n" +
                "Mainboard_Name\nB85M\nTemperature #1:38℃\nFan:1200%\nMainboard_END\n\n" +
                "RAM_START\nRAMTotalLoad:33%\nRAM_END\n\n",
                Report("CPU Core #2:43℃"));
        }

        [Fact]
        public void ReportsTheNewReadingAfterASensorChanges()
        {
            // Waiting for 43 first means the 57 seen later comes from this rewrite; finally puts
            // 43 back for tests that run after.
            Report("CPU Core #2:43℃");
            try
            {
                WriteSensors("57");
                Assert.Contains("CPU Core #2:57℃", Report("CPU Core #2:57℃"));
            }
            finally
            {
                WriteSensors("43");
            }
        }

        [Fact]
        public void SecondInstanceReturnsAtOnce()
        {
            Report("CPU_START");
            Thread second = new Thread(() => RunMain()) { IsBackground = true };
            second.Start();
            // Joining within five seconds shows the second Main returns instead of looping, while
            // the first stays alive.
            Assert.True(second.Join(5000));
            Assert.True(Running.IsAlive);
        }

        [Fact]
        public void InitFailsWhenTheMemoryCannotBeOpenedAtTheSizeAsked()
        {
            // A 100-byte read-only mapping already holds the name, so Init cannot get its
            // 5120-byte view and should return its failure code; the test asks only for more than
            // 1.
            using (MemoryMappedFile.CreateNew("Vision_Hardware.Tests.Memory", 100, MemoryMappedFileAccess.Read))
            {
                Assert.True(new Win32Mess().Init("Vision_Hardware.Tests.Memory", 5120) > 1);
            }
        }
    }
}
