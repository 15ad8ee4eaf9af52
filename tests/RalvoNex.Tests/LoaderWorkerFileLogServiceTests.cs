/*
 * Checks that LoaderWorkerFileLogService keeps its status in LoaderWorkerFileLog.txt beside the
 * program: Ok before any file exists, Error after an error is saved, and Ok again after an ok is
 * saved.
 */
using System;
using System.IO;
using RalvoNex.LoaderWorkerFileLogService;
using Xunit;

namespace RalvoNex.Tests
{
    public class LoaderWorkerFileLogServiceTests
    {
        [Fact]
        public void Status_IsOkWithoutFile_ErrorAfterError_OkAfterOk()
        {
            // File.Delete does not throw on a missing file, so every run starts with no status
            // file.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderWorkerFileLog.txt"));
            Assert.Equal(Status.Ok, LoaderWorkerFileLogService.LoaderWorkerFileLogService.ReadStatusFromFile().Status);

            LoaderWorkerFileLogService.LoaderWorkerFileLogService.SaveStatusErrorToFile("Błąd ładowania");
            var error = LoaderWorkerFileLogService.LoaderWorkerFileLogService.ReadStatusFromFile();
            Assert.Equal(Status.Error, error.Status);
            // StartsWith leaves whatever follows " : " unchecked.
            Assert.StartsWith("Błąd ładowania : ", error.GetMessage());

            LoaderWorkerFileLogService.LoaderWorkerFileLogService.SaveStatusOkToFile();
            var ok = LoaderWorkerFileLogService.LoaderWorkerFileLogService.ReadStatusFromFile();
            Assert.Equal(Status.Ok, ok.Status);
            Assert.Equal("ok", ok.GetMessage());
        }
    }
}
