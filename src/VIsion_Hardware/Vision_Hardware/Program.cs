/*
 * Reads hardware sensors through the OpenHardwareMonitor library and repeatedly publishes them as
 * one text block. Main keeps a single instance through a named mutex and opens a Computer with all
 * sensor groups enabled. On each pass it refreshes every device with UpdateVisitor, formats each
 * top-level device into a section for its hardware kind, and hands the joined text as bytes to a
 * Win32Mess object under the name "Global\\Temperature_Memory". A failed Init starts a visible
 * countdown that ends the program after ten failures in a row, while each success resets the
 * counter so the loop keeps running.
 */
using OpenHardwareMonitor.Hardware;
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;

using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace OpenHardwareMonitor
{
    public static class Program
    {
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);
        [DllImport("User32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int type);

        private static void TestClass()
        {
            System.Console.Title = "Vision_Hardware";
            IntPtr hd = new IntPtr(0);
            IntPtr hd1 = new IntPtr(0);
            hd = FindWindow(null, "Vision_Hardware");
            ShowWindow(hd, 0);
            Thread.Sleep(20);
        }
        /// <summary>
        /// Runs until Init fails ten passes in a row; see the counter notes below.
        /// </summary>
        private static void Main(string[] args)
        {
            bool ret;
            // createdNew is false when another process already owns a mutex with this name, so a
            // second launch returns at once without touching hardware.
            System.Threading.Mutex mutex = new System.Threading.Mutex(true, "Vision_Hardware.exe", out ret);
            if (!ret)
                return;

            // The enabled flags are set before Open so the library includes those hardware groups
            // when it opens.
            OpenHardwareMonitor.Hardware.Computer computer = new OpenHardwareMonitor.Hardware.Computer();
            computer.MainboardEnabled = true;
            computer.CPUEnabled = true;
            computer.RAMEnabled = true;
            computer.GPUEnabled = true;
            computer.FanControllerEnabled =true;
            computer.HDDEnabled = true;
            computer.Open();
            // A first refresh so sensors hold readings before the loop starts; each pass refreshes
            // again at its top.
            computer.Accept(new UpdateVisitor());

             // One instance is reused for every pass; Init is called on it each pass and Close
             // only on the exit path.
             Win32Mess wm = new Win32Mess();

            // i is not a plain pass count: a successful pass sets it back to 0, so the limit of
            // 120 is never reached and i only counts consecutive failed passes, up to 10.
            for (int i = 0; i < 120; i++)
            {
                computer.Accept(new UpdateVisitor());
                // Each pass builds fresh builders per hardware kind, and they are joined after the
                // hardware loop in a fixed order.
                StringBuilder STR_MAINBOARD = new StringBuilder();
                StringBuilder SRT_CPUTEMPERATURE = new StringBuilder();
                StringBuilder SRT_HDDTEMPERATURE = new StringBuilder();
                StringBuilder SRT_VGATEMPERATURE = new StringBuilder();
                StringBuilder sRT_RAM = new StringBuilder();

                StringBuilder Temptstring = new StringBuilder();

                // These counters live for one pass and run across all devices, so the second CPU
                // found is numbered 2 and disk load labels keep counting from one disk to the
                // next.
                int CPUSize_Number = 0;
                int HDDTOTALLoad_Number = 0;
                int HDD_Number = 0;
                int VGA_Number = 0;
                // Only top-level entries of computer.Hardware are read; sub-hardware is refreshed
                // by UpdateVisitor but its sensors are not listed here. Each entry is tested
                // against every kind but matches at most one, since HardwareType is a single
                // value.
                for (int a = 0; a < computer.Hardware.Length; a++)
                {

                    // 获取主板信息
                    if (computer.Hardware[a].HardwareType == HardwareType.Mainboard)
                    {
                        // The section is a header line, the board name, one "name:value℃" line per
                        // temperature sensor and a "Fan:" line per fan sensor. Temperatures use
                        // Nullable ToString, which gives an empty string when a sensor has no
                        // reading, so the line reads "name:℃".
                        STR_MAINBOARD.Append("Mainboard_Name\n");
                        STR_MAINBOARD.Append(computer.Hardware[a].Name);
                        STR_MAINBOARD.Append("\n");
                        for (int s = 0; s < computer.Hardware[a].Sensors.Length; s++)
                        {
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature)
                            {
                                STR_MAINBOARD.Append(computer.Hardware[a].Sensors[s].Name);
                                STR_MAINBOARD.Append(":");
                                STR_MAINBOARD.Append(computer.Hardware[a].Sensors[s].Value.ToString());
                                STR_MAINBOARD.Append("℃\n");

                            }
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Fan)
                            {

                                STR_MAINBOARD.Append("Fan:");
                                // A missing fan reading becomes 0, and the "0" format rounds to a
                                // whole number, e.g. 1234.6 prints as 1235.
                                STR_MAINBOARD.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("0"));
                                STR_MAINBOARD.Append("%\n");

                            }

                        }
                        STR_MAINBOARD.Append("Mainboard_END\n\n");

                    }

                    //  获取CPU相关信息
                    int CoreSize_Number = 0;
                    int TotalLoad_Number = 0;
                    int HDDSize_Nunber = 0;
                    // CoreSize_Number and TotalLoad_Number are declared inside the hardware loop,
                    // so they restart at 0 for each device.
                    if (computer.Hardware[a].HardwareType == HardwareType.CPU)
                    {
                        SRT_CPUTEMPERATURE.Append("CPU_START:\n");
                        // The CPU ordinal is written straight after "CPU_NAME" with no separator,
                        // e.g. "CPU_NAME1" followed by the name.
                        CPUSize_Number = CPUSize_Number + 1;

                        SRT_CPUTEMPERATURE.Append("CPU_NAME");
                        SRT_CPUTEMPERATURE.Append(CPUSize_Number);
                        SRT_CPUTEMPERATURE.Append(computer.Hardware[a].Name);
                        SRT_CPUTEMPERATURE.Append(".|\n");
                        for (int s = 0; s < computer.Hardware[a].Sensors.Length; s++)
                        {
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature)
                            {
                                // Every temperature sensor of the CPU gets a "CPU Core #n" label
                                // in sensor order. A device with four core sensors and one more
                                // temperature sensor yields labels #1 to #5 and a CPU_COER_SIZE of
                                // 5.
                                CoreSize_Number = CoreSize_Number + 1;

                                SRT_CPUTEMPERATURE.Append("CPU Core #");
                                SRT_CPUTEMPERATURE.Append(CoreSize_Number);
                                SRT_CPUTEMPERATURE.Append(":");
                                SRT_CPUTEMPERATURE.Append(computer.Hardware[a].Sensors[s].Value.ToString());
                                SRT_CPUTEMPERATURE.Append("℃\n");
                            }
                            // The TotalLoad_Number check lets only the first Load sensor in the
                            // sensor array through; later load sensors of the same CPU are
                            // skipped.
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Load && TotalLoad_Number == 0)
                            {

                                SRT_CPUTEMPERATURE.Append("Total Load:");
                                SRT_CPUTEMPERATURE.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("0"));

                                SRT_CPUTEMPERATURE.Append("%\n");
                                TotalLoad_Number = TotalLoad_Number + 1;
                            }

                        }
                        SRT_CPUTEMPERATURE.Append("CPU_COER_SIZE:");
                        SRT_CPUTEMPERATURE.Append(CoreSize_Number);
                        SRT_CPUTEMPERATURE.Append(".|\n");
                        SRT_CPUTEMPERATURE.Append("CPU_SIZE:");
                        SRT_CPUTEMPERATURE.Append(CPUSize_Number);
                        SRT_CPUTEMPERATURE.Append(".|\n");
                        SRT_CPUTEMPERATURE.Append("CPU_END\n\n");

                    }

                    //  获取硬盘相关信息
                    if (computer.Hardware[a].HardwareType == HardwareType.HDD)
                    {
                        SRT_HDDTEMPERATURE.Append("HDD_START\n");
                        HDD_Number = HDD_Number + 1;
                        SRT_HDDTEMPERATURE.Append("HDD_NAME");
                        SRT_HDDTEMPERATURE.Append(HDD_Number);
                        SRT_HDDTEMPERATURE.Append(computer.Hardware[a].Name);
                        SRT_HDDTEMPERATURE.Append(".|\n");
                        for (int s = 0; s < computer.Hardware[a].Sensors.Length; s++)
                        {
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature)
                            {
                                // The disk temperature label takes the current load counter plus
                                // one, before that disk's load line increments it. When the
                                // temperature sensor comes before the load sensor, both lines of
                                // the first disk read index 1, and a second disk's pair starts at
                                // 2 if the first disk had one load sensor.
                                SRT_HDDTEMPERATURE.Append("HDDTT");
                                SRT_HDDTEMPERATURE.Append(HDDTOTALLoad_Number + 1);
                                SRT_HDDTEMPERATURE.Append(computer.Hardware[a].Sensors[s].Value.ToString());
                                SRT_HDDTEMPERATURE.Append("℃\n");
                            }
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Load)
                            {
                                SRT_HDDTEMPERATURE.Append("HDDTotalLoad");
                                SRT_HDDTEMPERATURE.Append(HDDTOTALLoad_Number + 1);
                                SRT_HDDTEMPERATURE.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("0"));
                                SRT_HDDTEMPERATURE.Append("%\n");
                                // The counter is declared outside the hardware loop, so it counts
                                // load sensors across all disks in this pass.
                                HDDTOTALLoad_Number = HDDTOTALLoad_Number + 1;
                            }


                        }
                        SRT_HDDTEMPERATURE.Append("HDD_SIZE");
                        SRT_HDDTEMPERATURE.Append(HDD_Number);
                        SRT_HDDTEMPERATURE.Append(".|\n");

                        SRT_HDDTEMPERATURE.Append("HDD_END\n\n");
                    }


                    // 获取显卡相关信息
                    int GPUTotalLoad_Number = 0;
                    // NVIDIA and ATI GPUs share one section format and one VGA counter.
                    if (computer.Hardware[a].HardwareType == HardwareType.GpuNvidia || computer.Hardware[a].HardwareType == HardwareType.GpuAti)
                    {
                        SRT_VGATEMPERATURE.Append("VGA_START\n");
                        VGA_Number = VGA_Number + 1;
                        SRT_VGATEMPERATURE.Append("VGA_NAME");
                        SRT_VGATEMPERATURE.Append(VGA_Number);
                        SRT_VGATEMPERATURE.Append(computer.Hardware[a].Name);
                        SRT_VGATEMPERATURE.Append(".|\n");
                        for (int s = 0; s < computer.Hardware[a].Sensors.Length; s++)
                        {
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature)
                            {
                                SRT_VGATEMPERATURE.Append("GPU_Core::");
                                // GPU temperature is rounded to a whole number with null shown as
                                // 0, unlike CPU and disk temperatures, which print the raw value.
                                SRT_VGATEMPERATURE.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("0"));
                                SRT_VGATEMPERATURE.Append(".|\n");
                            }
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Control)
                            {
                                SRT_VGATEMPERATURE.Append("FAN:");
                                // Control values print through Nullable ToString, so they keep
                                // their fractional digits, and an absent reading leaves "FAN:%".
                                SRT_VGATEMPERATURE.Append(computer.Hardware[a].Sensors[s].Value.ToString());
                                SRT_VGATEMPERATURE.Append("%\n");
                            }

                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Load)
                            {

                                SRT_VGATEMPERATURE.Append("GPUTotalLoad:");
                                SRT_VGATEMPERATURE.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("#0"));
                                SRT_VGATEMPERATURE.Append("%\n");

                                GPUTotalLoad_Number = GPUTotalLoad_Number + 1;
                            }
                        }
                        SRT_VGATEMPERATURE.Append("VGA_SIZE");
                        SRT_VGATEMPERATURE.Append(VGA_Number);
                        SRT_VGATEMPERATURE.Append(".|\n");
                        SRT_VGATEMPERATURE.Append("VGA_END\n\n");
                    }

                    //  获取内存相关信息
                    if (computer.Hardware[a].HardwareType == HardwareType.RAM)
                    {
                        // Each Load sensor on the RAM device adds a rounded "RAMTotalLoad:" line,
                        // with null shown as 0.
                        sRT_RAM.Append("RAM_START\n");
                        for (int s = 0; s < computer.Hardware[a].Sensors.Length; s++)
                        {
                            if (computer.Hardware[a].Sensors[s].SensorType == OpenHardwareMonitor.Hardware.SensorType.Load)
                            {
                                sRT_RAM.Append("RAMTotalLoad:");
                                sRT_RAM.Append((computer.Hardware[a].Sensors[s].Value ?? 0).ToString("0"));
                                sRT_RAM.Append("%\n");
                            }

                        }
                        sRT_RAM.Append("RAM_END\n\n");
                    }
                }

                // The final text is always the CPU, disk, GPU, mainboard and RAM sections in that
                // order, whatever order the library enumerated the devices in.
                SRT_CPUTEMPERATURE.Append(SRT_HDDTEMPERATURE);
                SRT_CPUTEMPERATURE.Append(SRT_VGATEMPERATURE);
                SRT_CPUTEMPERATURE.Append(STR_MAINBOARD);
                SRT_CPUTEMPERATURE.Append(sRT_RAM);
                // Init gets the name and a size of 5120 on every pass. A return above 1 counts as
                // failure and skips writing for this pass.
                if (wm.Init("Global\\Temperature_Memory", 5120) > 1)
                {
                    // At i of 10, which is ten failures in a row, the countdown shows 0, Close is
                    // called and the loop breaks to computer.Close.
                    if (i >= 10)
                    {
                        System.Threading.Thread.Sleep(2000);
                        StringBuilder TIME = new StringBuilder();
                        string t = (10 - i).ToString();
                        TIME.Append(t);
                        Console.Clear();
                        Console.Out.Write("Program Memory open error, automatic exit:\t");
                        Console.Out.Write(TIME);
                        TIME = null;
                        wm.Close();
                        STR_MAINBOARD = null;
                        SRT_CPUTEMPERATURE = null;
                        SRT_HDDTEMPERATURE = null;
                        SRT_VGATEMPERATURE = null;
                        break;
                    }
                    // Below 10 the pass waits two seconds and shows 10 minus i as the remaining
                    // count, e.g. 7 at i of 3. It then retries through continue, which still runs
                    // i++.
                    System.Threading.Thread.Sleep(2000);
                    StringBuilder TIME1 = new StringBuilder();
                    string t1 = (10 - i).ToString();
                    TIME1.Append(t1);
                    Console.Clear();
                    Console.Out.Write("Program Memory open error, automatic exit:\t");
                    Console.Out.Write(TIME1);
                    TIME1 = null;
                    STR_MAINBOARD = null;
                    SRT_CPUTEMPERATURE = null;
                    SRT_HDDTEMPERATURE = null;
                    SRT_VGATEMPERATURE = null;
                    continue;
                }
                // Resetting to 0 means the next pass runs with i of 1 after the increment, so a
                // later failure starts the countdown at 9.
                i = 0;

                string value = SRT_CPUTEMPERATURE.ToString();
                // Encoding.Default maps the text, including the "℃" sign, through the system
                // default encoding, so a reader of the bytes needs the same encoding to decode it.
                Byte[] data = Encoding.Default.GetBytes(value);
                wm.Write(data, 0, data.Length);
                STR_MAINBOARD = null;
                SRT_CPUTEMPERATURE = null;
                SRT_HDDTEMPERATURE = null;
                SRT_VGATEMPERATURE = null;
                sRT_RAM = null;
            Temptstring = null;
                // Successful passes repeat about once per second, plus the time spent refreshing
                // sensors.
                System.Threading.Thread.Sleep(1000);
            }

            // Reached in practice only after the break on the failure path, since each success
            // resets i.
            computer.Close();
        }




    }




    /// <summary>
    /// Refreshes readings: passed to Computer.Accept, it walks every hardware node through Traverse
    /// and calls Update on each, recursing into sub-hardware.
    /// </summary>
    public class UpdateVisitor : IVisitor
    {



        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }
        public void VisitHardware(IHardware hardware)
        {
            hardware.Update();
            foreach (IHardware subHardware in hardware.SubHardware)
                subHardware.Accept(this);
        }
        /// <summary>
        /// Sensor and parameter visits do nothing, because the values are refreshed by the hardware
        /// Update calls.
        /// </summary>
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }

}
