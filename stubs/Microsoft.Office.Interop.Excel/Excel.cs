// Stand-in for Microsoft.Office.Interop.Excel, which no package registry here serves. It holds the
// namespace alone: ROMExcelHelper names it in a using directive and calls none of its members.
namespace Microsoft.Office.Interop.Excel
{
}
