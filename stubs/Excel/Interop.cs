// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program and is not served): the
// members ExcelExport calls. Showing a workbook opens its file with the program the system
// associates with it. Not the vendor's code.
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbooks Workbooks { get; }

        bool Visible { get; set; }

        void Quit();
    }

    public class Application : _Application
    {
        private bool _visible;

        public Workbooks Workbooks { get; } = new Workbooks();

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                if (!value)
                    return;
                foreach (var fileName in Workbooks.FileNames)
                    Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                Workbooks.FileNames.Clear();
            }
        }

        public void Quit()
        {
            Workbooks.FileNames.Clear();
        }
    }

    public class Workbooks
    {
        internal List<string> FileNames { get; } = new List<string>();

        public void Open(string fileName)
        {
            FileNames.Add(fileName);
        }
    }
}
