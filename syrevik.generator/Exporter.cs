/*
 * Builds a one-sheet spreadsheet in a new folder and then zips that folder. The constructor with
 * headers, or a later call to CreateExcelPackage, makes the folder, the package and its formatted
 * header row. The caller then fills the sheet through xlsWorkSheets, and
 * SaveExcelPackageAndZipFolder saves, disposes and zips. Saving before a package exists throws,
 * and the package is disposed after its first save.
 */
using System;
using OfficeOpenXml;
using System.IO;
using System.Drawing;
using syrevik.utils;

namespace syrevik.generator
{
    public class Exporter
    {
        public ExcelPackage xlsPackage;
        public ExcelWorksheets xlsWorkSheets;
        public FileInfo zipFile;

        public string baseName;
        private string parentFolder;
        public string destinationFolder;
        
        public Exporter(string folderToUse, string methodName)
        {
            baseName = methodName;
            parentFolder = folderToUse;
        }

        public Exporter(string folderToUse, string methodName, string[] headers)
            : this(folderToUse, methodName)
        {
            CreateExcelPackage(headers);
        }

        public void CreateExcelPackage(string[] headers)
        {
            Guid uniqueID = Guid.NewGuid();
            // No separator is added, so parentFolder must end with one for the new folder to lie
            // inside it; a fresh GUID gives each package its own folder.
            destinationFolder = parentFolder + "{" + uniqueID.ToString() + "}";
            Directory.CreateDirectory(destinationFolder);

            string fullPath = destinationFolder + @"\Ingenesis_" + baseName + ".xlsx";
            xlsPackage = new ExcelPackage(new FileInfo(fullPath));
            xlsWorkSheets = xlsPackage.Workbook.Worksheets;

            xlsPackage.Workbook.Worksheets.Add(baseName);
            for (int i = 0; i < headers.Length; i++)
            {
                // Row 1 takes the headers, with header i in column i + 1, since sheet and cell
                // indexes start at 1.
                xlsWorkSheets[1].Cells[1, i + 1].Value = headers[i];
            }

            // format header - bold, black on light gray
            using (ExcelRange r = xlsWorkSheets[1].Cells[1, 1, 1, headers.Length])
            {
                r.Style.Font.Bold = true;
                r.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                r.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
                r.Style.Font.Color.SetColor(Color.Black); 
            }

            // Splits below row 1, so the header row stays in view while scrolling.
            xlsWorkSheets[1].View.FreezePanes(2, 1);

            // default formatting: single text, right aligned
            xlsWorkSheets[1].Cells.Style.Numberformat.Format = "@";
            xlsWorkSheets[1].Cells.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;

            // document properties
            xlsPackage.Workbook.Properties.Title = String.Format("Galtadex {0}", baseName);
            xlsPackage.Workbook.Properties.Company = "Galtadex LLC";
        }

        public FileInfo SaveExcelPackageAndZipFolder(bool autofitColumns)
        {
            if (xlsPackage == null)
                throw new ApplicationException("Excel package is not created !");


            try
            {
                if (autofitColumns)
                    xlsWorkSheets[1].Cells.AutoFitColumns(0);

                xlsPackage.Save();
            }
            finally
            {
                // Disposed even when autofit or save throws.
                xlsPackage.Dispose();
            }

            string zipFileName = String.Format("{0}.zip", "Galtadex_" + baseName);
            Utils.ZipFolder(this.destinationFolder, zipFileName);

            // The returned path points at zipFileName inside destinationFolder.
            zipFile = new FileInfo(destinationFolder + @"\" + zipFileName);
            return zipFile;
        }


    }
}
