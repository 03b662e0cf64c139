/*
 * Trims trailing blank rows from a 1-based worksheet value array and looks up a catalog template
 * by ID.
 */
using Microsoft.Office.Interop.Excel;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class ROMExcelHelper
    {
        /// <summary>
        /// Gets the row count.
        /// </summary>
        /// <param name="xlsData">The XLS data.</param>
        /// <returns></returns>
        private int GetRowCount(object[,] xlsData)
        {
            int idx = xlsData.GetLength(0);
            int num = 0;
            // Counts blank rows up from the bottom, judging by column 1 alone, and stops at the
            // first filled row; e.g. 10 rows with rows 9 and 10 blank gives 8, and all blank gives
            // 0.
            for (int i = idx; i > 0; i--)
            {
                if (xlsData[i, 1] != null && xlsData[i, 1].ToString() != string.Empty)
                {
                    break;
                }
                num++;
            }
            idx -= num;
            return idx;
        }

        private ROMTemplate GetTemplate(string templateID)
        {
            ROMTemplate romTemplate = null;
            ROMTemplateHelper romHelper = new ROMTemplateHelper();
            ROMTemplate[] templateArray = romHelper.GetAllROMTemplatesInCatalog();
            // The first template whose ID matches wins; no match gives null.
            for (int i = 0; i < templateArray.Length; i++)
            {
                if (templateID == templateArray[i].ID)
                {
                    romTemplate = templateArray[i];
                    break;
                }
            }
            return romTemplate;
        }
    }
}
