/*
 * How widely a hidden recipe is hidden: only at the bench where it was hidden, at every bench of
 * that bench's type, or at every bench.
 */
namespace NiceBillTabExpansion
{
    public enum HideScope
    {
        SpecificWorkbench,
        WorkbenchType,
        Everywhere
    }
}
