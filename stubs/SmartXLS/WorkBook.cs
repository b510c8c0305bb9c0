// Stand-in for SmartXLS.WorkBook (commercial library, served by no registry): a spreadsheet in
// memory over NPOI with the members the program calls. Rows and columns are 0-based; every cell
// operation works on the selected sheet (Sheet). A new WorkBook holds one empty sheet in .xlsx form.
using System;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SmartXLS
{
    public class WorkBook
    {
        private IWorkbook book;
        private int sheetIndex;

        public WorkBook()
        {
            book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
        }

        /// <summary>Index of the sheet the cell operations work on.</summary>
        public int Sheet
        {
            get { return sheetIndex; }
            set
            {
                if (value < 0 || value >= book.NumberOfSheets) throw new ArgumentOutOfRangeException("Sheet", value, "no such sheet");
                sheetIndex = value;
            }
        }

        /// <summary>Index of the sheet with this name, -1 when there is none.</summary>
        public int findSheetByName(string name)
        {
            return book.GetSheetIndex(name);
        }

        /// <summary>Index of the last row of the selected sheet.</summary>
        public int LastRow
        {
            get { return CurrentSheet.LastRowNum; }
        }

        /// <summary>Reads a .xls or .xlsx file (the format is recognised from its content).</summary>
        public void read(string fileName)
        {
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                read(fs);
        }

        public void read(Stream stream)
        {
            Load(WorkbookFactory.Create(stream));
        }

        public void readXLSX(string fileName)
        {
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Load(new XSSFWorkbook(fs));
        }

        /// <summary>Writes the workbook as a .xls file.</summary>
        public void write(string fileName)
        {
            Save(fileName, book is HSSFWorkbook ? book : CopyValues(new HSSFWorkbook()));
        }

        /// <summary>Writes the workbook as a .xlsx file.</summary>
        public void writeXLSX(string fileName)
        {
            Save(fileName, book is XSSFWorkbook ? book : CopyValues(new XSSFWorkbook()));
        }

        /// <summary>Recalculates every formula of the workbook.</summary>
        public void recalc()
        {
            book.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
        }

        /// <summary>The cell as text, as it is shown (a formula gives its result); "" for an empty cell.</summary>
        public string getText(int row, int col)
        {
            ICell cell = GetCell(row, col, false);
            if (cell == null) return "";
            IFormulaEvaluator evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            return new DataFormatter(CultureInfo.InvariantCulture).FormatCellValue(cell, evaluator);
        }

        public void setText(int row, int col, string text)
        {
            GetCell(row, col, true).SetCellValue(text);
        }

        /// <summary>The cell as a number: 0 for an empty cell, text is parsed, a formula gives its result.</summary>
        public double getNumber(int row, int col)
        {
            ICell cell = GetCell(row, col, false);
            if (cell == null) return 0;
            CellType type = cell.CellType == CellType.Formula
                ? book.GetCreationHelper().CreateFormulaEvaluator().EvaluateFormulaCell(cell)
                : cell.CellType;
            switch (type)
            {
                case CellType.Numeric: return cell.NumericCellValue;
                case CellType.Boolean: return cell.BooleanCellValue ? 1 : 0;
                case CellType.String: return double.Parse(cell.StringCellValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                case CellType.Blank: return 0;
            }
            throw new InvalidOperationException("cell " + row + "," + col + " holds no number");
        }

        public void setNumber(int row, int col, double value)
        {
            GetCell(row, col, true).SetCellValue(value);
        }

        /// <summary>Cell type: 0 empty, 1 number, 2 text, 3 logical, 4 error (a formula gives its result's type).</summary>
        public int getType(int row, int col)
        {
            ICell cell = GetCell(row, col, false);
            if (cell == null) return 0;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric: return 1;
                case CellType.String: return cell.StringCellValue == "" ? 0 : 2;
                case CellType.Boolean: return 3;
                case CellType.Error: return 4;
            }
            return 0;
        }

        private ISheet CurrentSheet
        {
            get { return book.GetSheetAt(sheetIndex); }
        }

        private void Load(IWorkbook loaded)
        {
            book = loaded;
            if (book.NumberOfSheets == 0) book.CreateSheet("Sheet1");
            sheetIndex = 0;
        }

        private ICell GetCell(int row, int col, bool create)
        {
            ISheet sheet = CurrentSheet;
            IRow r = sheet.GetRow(row);
            if (r == null)
            {
                if (!create) return null;
                r = sheet.CreateRow(row);
            }
            ICell cell = r.GetCell(col);
            if (cell == null && create) cell = r.CreateCell(col);
            return cell;
        }

        /// <summary>Copies sheet names and cell values (not styles) into another workbook format.</summary>
        private IWorkbook CopyValues(IWorkbook target)
        {
            for (int s = 0; s < book.NumberOfSheets; s++)
            {
                ISheet from = book.GetSheetAt(s);
                ISheet to = target.CreateSheet(from.SheetName);
                foreach (IRow r in from)
                {
                    IRow nr = to.CreateRow(r.RowNum);
                    foreach (ICell c in r)
                    {
                        ICell nc = nr.CreateCell(c.ColumnIndex);
                        switch (c.CellType)
                        {
                            case CellType.Numeric: nc.SetCellValue(c.NumericCellValue); break;
                            case CellType.String: nc.SetCellValue(c.StringCellValue); break;
                            case CellType.Boolean: nc.SetCellValue(c.BooleanCellValue); break;
                            case CellType.Formula: nc.SetCellFormula(c.CellFormula); break;
                        }
                    }
                }
            }
            return target;
        }

        private static void Save(string fileName, IWorkbook toWrite)
        {
            using (FileStream fs = File.Create(fileName))
                toWrite.Write(fs);
        }
    }
}
