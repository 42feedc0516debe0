// Stand-in for the Open Hardware Monitor library (OpenHardwareMonitorLib.dll), which no registry serves.
// The real library reads sensor chips, SMART and GPU drivers; this one reads the sensors from the text file
// named by the environment variable HARDWARE_SENSORS, one line a sensor, tab-separated:
// hardware type, hardware name, sensor type, sensor name, value (empty: no reading; invariant culture).
// Lines with fewer fields are passed over. Only the members that Vision_Hardware calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        HDD
    }

    public enum SensorType
    {
        Temperature,
        Fan,
        Load,
        Control
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public interface IParameter
    {
    }

    public class Computer : IComputer
    {
        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        /// <summary>
        /// This stub ignores this flag, while in the library it turns on the external fan
        /// controller boards.
        /// </summary>
        public bool FanControllerEnabled { get; set; }
        public bool HDDEnabled { get; set; }
        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open()
        {
            List<IHardware> hardware = new List<IHardware>();
            foreach (string[] line in SensorLines())
            {
                HardwareType type = (HardwareType)Enum.Parse(typeof(HardwareType), line[0]);
                if (Enabled(type) && !hardware.Any(h => h.HardwareType == type && h.Name == line[1]))
                    hardware.Add(new FileHardware(type, line[1]));
            }
            Hardware = hardware.ToArray();
        }

        public void Close()
        {
            Hardware = new IHardware[0];
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
                hardware.Accept(visitor);
        }

        private bool Enabled(HardwareType type)
        {
            switch (type)
            {
                case HardwareType.Mainboard:
                    return MainboardEnabled;
                case HardwareType.CPU:
                    return CPUEnabled;
                case HardwareType.RAM:
                    return RAMEnabled;
                case HardwareType.HDD:
                    return HDDEnabled;
                default:
                    return GPUEnabled;
            }
        }

        internal static IEnumerable<string[]> SensorLines()
        {
            string path = Environment.GetEnvironmentVariable("HARDWARE_SENSORS");
            if (string.IsNullOrEmpty(path))
                return new string[0][];
            return File.ReadAllLines(path).Select(line => line.Split('\t')).Where(fields => fields.Length >= 5);
        }
    }

    internal class FileHardware : IHardware
    {
        public FileHardware(HardwareType hardwareType, string name)
        {
            HardwareType = hardwareType;
            Name = name;
            Update();
        }

        public string Name { get; private set; }
        public HardwareType HardwareType { get; private set; }
        public ISensor[] Sensors { get; private set; }
        /// <summary>
        /// Always empty here, so mainboard readings sit on the mainboard itself; in the library the
        /// mainboard holds no sensors of its own and its temperatures and fans belong to its
        /// sub-hardware chips.
        /// </summary>
        public IHardware[] SubHardware { get; } = new IHardware[0];

        public void Update()
        {
            // Each call builds new sensor objects from the file, whereas the library keeps its
            // sensor objects and only refreshes their values.
            Sensors = Computer.SensorLines()
                .Where(line => line[0] == HardwareType.ToString() && line[1] == Name)
                .Select(line => new FileSensor(line[3], (SensorType)Enum.Parse(typeof(SensorType), line[2]),
                    line[4].Length == 0 ? (float?)null : float.Parse(line[4], CultureInfo.InvariantCulture)))
                .ToArray();
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }
    }

    internal class FileSensor : ISensor
    {
        public FileSensor(string name, SensorType sensorType, float? value)
        {
            Name = name;
            SensorType = sensorType;
            Value = value;
        }

        public string Name { get; private set; }
        public SensorType SensorType { get; private set; }
        public float? Value { get; private set; }
    }
}
