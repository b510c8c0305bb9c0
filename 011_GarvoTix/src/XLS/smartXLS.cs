using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartXLS;


namespace XLS
{
    /// <summary>
    /// All public cell methods take 1-based column and row numbers and convert them to the 0-based
    /// row and column order that WorkBook uses.
    /// </summary>
    public class smartXLS
    {
        WorkBook wb;
        public bool Open(string filename)
        {
            // A new WorkBook is made on each call, so a previously opened file is replaced. Errors
            // from read are not caught here and propagate to the caller.
            wb = new WorkBook();
            wb.read(filename);
            return true;
        }

        //select work sheet by name
        public void selectWorkSheet(string sheetName)
        {

            wb.Sheet = wb.findSheetByName(sheetName);
        }

        /// <summary>
        /// The search looks for a substring in the first column only and is case-sensitive. It
        /// returns the 1-based number of the row after the match, for example a match on 0-based
        /// row 4 returns 5. It returns -1 when no row matches.
        /// </summary>
        public int searchForHeaderRow(string searchFor)
        {
            //Loop through rows in sheet
            for (var i = 0; i <= wb.LastRow; i++)
            {
                //if x column = the search then return this row.
                if (wb.getText(i, 0).Contains(searchFor) == true) return i + 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns Value of Cell from Workbook
        /// </summary>
        /// <param name="x">Column Number</param>
        /// <param name="y">Row Number</param>
        public string getCellValueAsString(int x, int y)
        {
            --x;


            --y;
            // The type codes are handled as follows: 0 is empty, 1 is a number, 2 is text, and 3
            // is a 1/0 value shown as TRUE/FALSE. Any other code yields "".
            var cellDataType = wb.getType(y, x);
            if (cellDataType == 0)
            {
                return "";
            }
            else if (cellDataType == 1)
            {
                // The number in full and in invariant form: 40000 gives "40000" and 2.5 gives "2.5".
                return wb.getNumber(y, x).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (cellDataType == 2)
            {
                // The coordinates are re-incremented here because getCellText decrements them
                // again.
                return getCellText(x + 1, y + 1);
            }
            else if (cellDataType == 3)
            {
                String val = Convert.ToInt16(wb.getNumber(y, x)).ToString();
                // Any number other than 1 or 0 after rounding gives "".
                if (val == "1") return "TRUE"; else if (val == "0") return "FALSE"; else return "";
            }
            return "";

        }



        /// <summary>
        /// Returns Value of Cell
        /// </summary>
        /// <param name="x">Column Number</param>
        /// <param name="y">Row Number</param>
        public double getCellNumber(int x, int y)
        {
            --x;

            --y;
            // This returns the raw double with no rounding.
            return wb.getNumber(y, x);
        }
        /// <summary>
        /// Returns text Value of Cell from Workbook
        /// </summary>
        /// <param name="x">Column Number</param>
        /// <param name="y">Row Number</param>
        public string getCellText(int x, int y)
        {
            --x;

            --y;
            return wb.getText(y, x);
        }

        /// <summary>
        /// Returns true if Cell is Empty 
        /// </summary>
        /// <param name="x">Column Number</param>
        /// <param name="y">Row Number</param>
        public Boolean isEmpty(int x, int y)
        {
            
            // A cell counts as empty only when its text is exactly "".
            if (wb.getText(y - 1, x - 1) == "") return true;
            else return false;
        }





    }

}
