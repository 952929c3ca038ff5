using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationProject
{
    class ExcelController
    {
        private Excel.Application xlApp;
        private Excel.Workbook xlWorkbook;
        private string path = System.IO.Directory.GetParent(System.IO.Directory.GetCurrentDirectory()).Parent.FullName;

        public ExcelController()
        {
            xlApp = new Microsoft.Office.Interop.Excel.Application();
        }

        public Excel.Worksheet openExcel(Excel.Application xlApp, string documentName, string sheetName)
        {
            xlWorkbook = xlApp.Workbooks.Open(System.IO.Path.Combine(path, "data", documentName));
            Excel.Worksheet xlWorksheet = (Excel.Worksheet)xlWorkbook.Worksheets[sheetName];
            return xlWorksheet;
        }

        public Dictionary<string, string> excelFun(string documentName, string sheetName, string columnName, string columnValue)
        {
            Dictionary<string, string> excelContent = new Dictionary<string, string>();
            Excel.Worksheet xlWorksheet = openExcel(xlApp, documentName, sheetName);
            Excel.Range xlRange = xlWorksheet.UsedRange;
            int rowCount = xlRange.Rows.Count;
            int colCount = xlRange.Columns.Count;
            int searchRow = 1;
            int columnForSearch=0;

            for (int i = 1; i <= colCount; i++)
            {
                Excel.Range xlP1Range = (Excel.Range)xlWorksheet.Cells[searchRow, i];
                if (xlP1Range.Value2 != null)
                {
                    string s = xlP1Range.Value2.ToString();
                    if (s.Equals(columnName))
                    {
                        columnForSearch = xlP1Range.Column;
                        break;
                    }
                }
            }

            Excel.Range oRng = null;
            if (columnForSearch != 0)
            {
            Excel.Range tmp = (Excel.Range)xlWorksheet.Columns[columnForSearch];
            oRng = tmp.Find(columnValue, System.Type.Missing,
            Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlWhole,
            Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext,
            System.Type.Missing,System.Type.Missing, System.Type.Missing);
            }

            // preparing the dictionary, none when the column or the value isn't in the sheet
            excelContent = null;
            if (oRng != null)
            {
            int targetRow = oRng.Row;
            excelContent = excelRowToDictionary(targetRow, colCount, xlWorksheet);
            }

            //release excel runtime
            xlApp.Workbooks.Close();
            xlApp.Quit();

            return excelContent;
        }

        //this function returns a dictionary of all the columns in the rows given as parameter
        public Dictionary<string, string> excelRowToDictionary(int targetRow, int numColumns, Excel.Worksheet xlWorksheet)
        {
            Dictionary<string, string> dictToRet = new Dictionary<string, string>();
            for (int col = 1; col <= numColumns; col++)
            {
                Excel.Range xlP2Range = (Excel.Range)xlWorksheet.Cells[targetRow, col];
                Excel.Range xlP1Range = (Excel.Range)xlWorksheet.Cells[1, col];
                if (xlP2Range.Value2 != null && xlP1Range.Value2 != null)
                {
                    string excelValue = xlP2Range.Value2.ToString();
                    string excelField = xlP1Range.Value2.ToString();
                    dictToRet[excelField] = excelValue;
                }
            }
            return dictToRet;
        }

        public static bool compareDictionaryToExcel(Dictionary<string,string> dict1, Dictionary<string,string> dict2, float pulseRatio)
        {
            bool res = true;
            float f;
            string s = "";
            foreach (KeyValuePair<string, string> keyValuePair in dict1)
            {
                string key1 = keyValuePair.Key;
                string value2;
                if(dict2.TryGetValue(key1, out value2))
                {
                    string value1 = dict1[key1];
                    int val1;
                    if (!int.TryParse(value1, out val1))
                    {
                        Console.WriteLine("couldn't convert value from dictionary to integer {0}", value1);
                        Report.detailOutput.WriteLine("couldn't convert value from dictionary to integer {0}", value1);
                    }
                    int val2;
                    if (!int.TryParse(value2, out val2))
                    {
                        Console.WriteLine("couldn't convert value from dictionary to integer {0}", value2);
                        Report.detailOutput.WriteLine("couldn't convert value from dictionary to integer {0}", value2);
                    }
                    if (value1.Equals(value2))
                        continue;
                    else
                    { 
                        if (float.TryParse(value2, out f))//value is a number
                        {
                            int excelToPulse = (int)Math.Round(f / pulseRatio);
                            int excelToPulsePerHour = (int)Math.Round((2048 * (pulseRatio / f)) * 3600);
                            string excelValue = excelToPulse.ToString();
                            string excelValueHour = excelToPulsePerHour.ToString();
                            if (value1.Equals(excelValue))
                            {
                                Console.WriteLine("Difference in units in field {0}: value in excel is in Liters", keyValuePair.Key);
                                Report.detailOutput.WriteLine("Difference in units in field {0}: value in excel is in Liters", keyValuePair.Key);
                            }
                            else if (Math.Abs(val1 - excelToPulse) < 300)
                            {
                                Console.WriteLine("Difference in units in field {0} with a small deviation: value in excel is in Liters", keyValuePair.Key);
                                Report.detailOutput.WriteLine("Difference in units in field {0} with a small deviation: value in excel is in Liters", keyValuePair.Key);
                                Report.detailOutput.WriteLine("value in product - {1}, value in excel - {2}, excel (liters to pulses) - {3}, excel (L/h to pulses) - {4}", keyValuePair.Key, value1, value2, excelValue, excelValueHour);
                            }
                            else if (value1.Equals(excelValueHour))
                            {
                                Console.WriteLine("Difference in units in field {0}: value in excel is in Liters per Hour", keyValuePair.Key);
                                Report.detailOutput.WriteLine("Difference in units in field {0}: value in excel is in Liters per Hour", keyValuePair.Key);
                            }
                            else if (Math.Abs(val1 - excelToPulsePerHour) < 300)
                            {
                                Console.WriteLine("Difference in units in field {0} with a small deviation: value in excel is in Liters per Hour", keyValuePair.Key);
                                Report.detailOutput.WriteLine("Difference in units in field {0} with a small deviation: value in excel is in Liters per Hour", keyValuePair.Key);
                                Report.detailOutput.WriteLine("value in product - {1}, value in excel - {2}, excel (liters to pulses) - {3}, excel (L/h to pulses) - {4}", keyValuePair.Key, value1, value2, excelValue, excelValueHour);
                            }
                            else
                            {
                                Console.WriteLine("Difference in field {0}: value in product - {1}, value in excel - {2}, excel (liters to pulses) - {3}, excel (L/h to pulses) - {4}", keyValuePair.Key, value1, value2, excelValue, excelValueHour);
                                Report.detailOutput.WriteLine("Difference in field {0}: value in product - {1}, value in excel - {2}, excel (liters to pulses) - {3}, excel (L/h to pulses) - {4}", keyValuePair.Key, value1, value2, excelValue, excelValueHour);
                                res = false;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Difference in field {0}: value in product - {1}, value in excel - {2}", keyValuePair.Key, value1, value2);
                            Report.detailOutput.WriteLine("Difference in field {0}: value in product - {1}, value in excel - {2}", keyValuePair.Key, value1, value2);
                            res = false;
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Difference in fields: no field in excel - {0}", keyValuePair.Key);
                    Report.detailOutput.WriteLine("Difference in fields: no field in excel - {0}", keyValuePair.Key);
                }
            }
            return res;
        }

        public bool compareDictionaries(Dictionary<string,string> dict1, Dictionary<string,string> dict2)
        {
            bool res = true;
            foreach (KeyValuePair<string, string> keyValuePair in dict1)
            {
                string key1 = keyValuePair.Key;
                string value2;
                if(dict2.TryGetValue(key1, out value2))
                {
                    string value1 = dict1[key1];
                    if (value1.Equals(value2))
                        continue;
                    else
                    {
                        Console.WriteLine("Difference in field {0}: value before - {1}, value after - {2}", keyValuePair.Key, value1, value2);
                        res = false;
                    }
                }
                else
                {
                    Console.WriteLine("Difference in fields: no field after upgrade - {0}", keyValuePair.Key);
                    res = false;
                }
            }
            return res;
        }
    }
}
