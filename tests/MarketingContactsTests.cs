/*
 * Checks that MarketingContacts turns a list of contacts into a workbook. It builds one full
 * contact and one almost empty contact, calls GetBytes, reopens the bytes with ClosedXML and reads
 * the Marketing sheet back cell by cell.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GarletorUtils.Classes;
using TorteBex.General;
using Xunit;

namespace TorteBex.Tests
{
    public class MarketingContactsTests
    {
        [Fact]
        public void GetBytes_WritesTenColumnsWithNaForEmptyValues()
        {
            // The second contact leaves most fields unset and sets its last name to an empty
            // string, so both null and empty values are covered.
            List<MarketingContact> contacts = new List<MarketingContact>
            {
                new MarketingContact { TitleName = "Mr", FirstName = "Sam", LastName = "Dube", EmailAddress = "sam@example.com", CellNumber = "0825550101", NumberOfVisits = 3, AddressCountryName = "South Africa", AddressPostalProv = "Gauteng", AddressPostalCity = "Pretoria", AddressPostalCode = "0001" },
                new MarketingContact { FirstName = "Lee", LastName = "", NumberOfVisits = 0 }
            };

            byte[] bytes = new MarketingContacts(contacts).GetBytes();

            using (XLWorkbook book = new XLWorkbook(new MemoryStream(bytes)))
            {
                IXLWorksheet sheet = book.Worksheet("Marketing");
                Assert.Equal(new[] { "Title", "Firstname", "Lastname", "Email", "Mobile", "Visits", "Nationality", "Province", "City/Town", "Code" },
                    Enumerable.Range(1, 10).Select(c => sheet.Cell(1, c).GetString()));
                // The mobile number must keep its leading zero, which holds only if the cell is
                // written as text rather than as a number.
                Assert.Equal("0825550101", sheet.Cell(2, 5).GetString());
                Assert.Equal("3", sheet.Cell(2, 6).GetString());
                // Missing and empty values print as n/a, while a visit count of 0 still prints as
                // 0.
                Assert.Equal(new[] { "n/a", "Lee", "n/a", "n/a", "n/a", "0", "n/a", "n/a", "n/a", "n/a" },
                    Enumerable.Range(1, 10).Select(c => sheet.Cell(3, c).GetString()));
                // The Visits column is centred, and the column after it is not.
                Assert.Equal(XLAlignmentHorizontalValues.Center, sheet.Column(6).Style.Alignment.Horizontal);
                Assert.NotEqual(XLAlignmentHorizontalValues.Center, sheet.Column(7).Style.Alignment.Horizontal);
            }
        }
    }
}
