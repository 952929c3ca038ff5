/*
 * Checks ExcelController against the shipped parameter workbook. excelFun is expected to return
 * the meters-sheet row whose given column holds the given value, and null when no cell matches or
 * the column is absent. compareDictionaryToExcel is expected to accept a product whose values
 * agree with that row and reject one that differs.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace AutomationProject.Tests
{
    /// <summary>
    /// NUnit runs fixtures in ascending Order, so these workbook checks come before JobTests, which
    /// is marked 2.
    /// </summary>
    [Order(1)]
    public class ExcelControllerTests
    {
        private const string Sheet = "PN_parameters_PRD_ver 1.3.xlsx";

        [Test]
        public void ExcelFunFindsTheMeterRowByItsName()
        {
            Dictionary<string, string> row = new ExcelController().excelFun(Sheet, "meters", "displayName", "M-200");
            Assert.That(row["displayName"], Is.EqualTo("M-200"));
            Assert.That(row["vmaxConsump"], Is.EqualTo("6000"));
        }

        [Test]
        public void ExcelFunGivesNoRowForAModelOrAColumnNotInTheSheet()
        {
            Assert.That(new ExcelController().excelFun(Sheet, "meters", "displayName", "M-10"), Is.Null);  // not the M-100 row
            Assert.That(new ExcelController().excelFun(Sheet, "meters", "modelName", "M-100"), Is.Null);
        }

        [Test]
        public void CompareDictionaryToExcelPassesAMatchingProductAndFailsADifferingOne()
        {
            Dictionary<string, string> excel = new ExcelController().excelFun(Sheet, "meters", "displayName", "M-100");
            // notInExcel is a key the M-100 row lacks, so the first assertion also checks that
            // such a key does not make the comparison fail.
            var product = new Dictionary<string, string> { { "vmaxConsump", "3000" }, { "vminConsump", "10" }, { "notInExcel", "1" } };
            Assert.That(ExcelController.compareDictionaryToExcel(product, excel, 1f), Is.True);
            product["vmaxConsump"] = "7777";
            Assert.That(ExcelController.compareDictionaryToExcel(product, excel, 1f), Is.False);
        }
    }
}
