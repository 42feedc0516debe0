/*
 * Keeps one named memory-mapped region open: Init creates or opens it and its view once and
 * returns 0, or cleans up and returns 2 on any failure; Write copies bytes into the view; Close
 * releases both.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace OpenHardwareMonitor
{
    public class Win32Mess
    {
        private MemoryMappedFile memory;
        private MemoryMappedViewAccessor view;

        public int Init(string name, long size)
        {
            if (view != null)
                return 0;
            try
            {
                memory = MemoryMappedFile.CreateOrOpen(name, size);
                view = memory.CreateViewAccessor(0, size);
                return 0;
            }
            catch (Exception)
            {
                Close();
                return 2;
            }
        }

        public void Write(byte[] data, int offset, int length)
        {
            // Needs a successful Init first, and offset plus length must fit within the size given
            // to Init.
            view.WriteArray(offset, data, 0, length);
        }

        public void Close()
        {
            if (view != null)
                view.Dispose();
            if (memory != null)
                memory.Dispose();
            view = null;
            memory = null;
        }
    }
}
