// Plain stand-in for the maker's WelbelioWorkflow print queue. The workflow server that prints the queued
// documents is not part of this project: each job is kept as a file in the Printing folder beside the program.
using System;
using System.IO;

namespace WelbelioWorkflow
{
    public static class WelbelioWorkflowPrintService
    {
        public static int Save(byte[] printData, int objectId, int objectTypeId, int? object2Id, int? objectType2Id, int moduleId, string fileName, DateTime date, int? printingType, int? copiesNo, bool printed, string externalPrinterName)
        {
            string printingFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printing");
            Directory.CreateDirectory(printingFolder);

            int id = Directory.GetFiles(printingFolder).Length + 1;
            File.WriteAllBytes(Path.Combine(printingFolder, id + "_" + fileName), printData);

            return id;
        }
    }
}
