/*
 * Orders scan definitions: null entries first, registration scans after all other non-null
 * entries, and otherwise upper-only before lower-only before both-jaw scans. Within a group,
 * entries are ranked by the position of their ScanDataType in a caller-supplied list, with
 * unlisted types after all listed ones in enum order. The static Sort copies the input list and
 * hands the copy to the comparer, which breaks ties by each entry's index in that copy, so equal
 * items keep their input order although List.Sort is not stable. A mush-bite flag moves an
 * antagonist scan of one jaw relative to the other jaw's scans, and an optional flag puts
 * definitions with more teeth first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorlaNia.Model;
using DentalConfig;

namespace dorlaNia
{
    public class UpperThenLowerThenBothScanDefinitionComparer : Comparer<ExtendedScanDefinition>
    {
        /// <summary>
        /// putMultiTeethInFront defaults to false, so only callers that ask for it get the
        /// tooth-count ordering.
        /// </summary>
        public static void Sort(List<ExtendedScanDefinition> listToSort, List<ScanDataType> scanDataTypeSortOrder, bool isMushBite, bool putMultiTeethInFront = false)
        {
            List<ExtendedScanDefinition> tmpList = new List<ExtendedScanDefinition>();
            // The copy is needed because List.Sort reorders listToSort in place, while the
            // comparer must look up the original indices.
            tmpList.AddRange(listToSort); //copy the unordered list
            listToSort.Sort(new UpperThenLowerThenBothScanDefinitionComparer(scanDataTypeSortOrder, isMushBite, putMultiTeethInFront, tmpList));
        }

        private bool _isMushBite;

        /// <summary>
        /// gets / sets the sortOrder in which the ScanDataTypes are sorted.
        /// The first element in the list is the most important and will be in the highest list position.
        /// If ScanDataTypes are not in this list then they will be at the end and are sorted by there enum values.
        ///  </summary>
        private List<ScanDataType> ScanDataTypeSortOrder { get; set; }

        private bool _putMultiTeethInFront;
        /// <summary>
        /// Original input order, used as the last tie-breaker; each IndexOf lookup scans the list
        /// linearly.
        /// </summary>
        private List<ExtendedScanDefinition> OrderInCaseOfInconsistencies;

        private UpperThenLowerThenBothScanDefinitionComparer(List<ScanDataType> scanDataTypeSortOrder, bool isMushBite, bool putMultiTeethInFront, List<ExtendedScanDefinition> OrderInCaseOfInconsistencies)
        {
            // A null sort order throws; an empty one is allowed and ranks every type by Count plus
            // enum value.
            if (scanDataTypeSortOrder == null) { throw new ArgumentNullException(); }
            _isMushBite = isMushBite;
            ScanDataTypeSortOrder = scanDataTypeSortOrder;
            _putMultiTeethInFront = putMultiTeethInFront;
            this.OrderInCaseOfInconsistencies = OrderInCaseOfInconsistencies;
        }

        public override int Compare(ExtendedScanDefinition x, ExtendedScanDefinition y)
        {
            // Null entries sort before all non-null ones, and two nulls compare equal.
            if (x == null && y != null)
            {
                return -1;
            }
            else if (x != null && y == null)
            {
                return 1;
            }
            else if (x == null && y == null)
            {
                return 0;
            }

            // bite always last!
            if (x.ScanDataType == ScanDataType.Registration && y.ScanDataType != ScanDataType.Registration)
            {
                return 1;
            }

            if (x.ScanDataType != ScanDataType.Registration && y.ScanDataType == ScanDataType.Registration)
            {
                return -1;
            }

            // Two bite-registration strategies (extra bite or desktop digital impression bite)
            // keep their input order; other Registration pairs continue to the jaw and type rules
            // below.
            if (x.ScanDataType == ScanDataType.Registration && y.ScanDataType == ScanDataType.Registration)
            {
                if (x.Strategy == ScanType.ExtraBiteRegistrationScan || x.Strategy == ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                {
                    if (y.Strategy == ScanType.ExtraBiteRegistrationScan || y.Strategy == ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                    {
                        if (OrderInCaseOfInconsistencies != null)
                        {
                            return OrderInCaseOfInconsistencies.IndexOf(x) - OrderInCaseOfInconsistencies.IndexOf(y);
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            // always to antagonist in last place of the first jaw
            if (x.OnlyUpperTeeth)
            {
                if (y.OnlyLowerTeeth)
                {
                    // Example: with order [ScanAbutment, Overview, Antagonist], a lower
                    // ScanAbutment has rank 0 and Overview 1, so 0 < 1 returns 1 and the upper
                    // antagonist comes after it. A lower scan ranked at or after Overview comes
                    // after the antagonist. If Overview is absent, its rank is -1, so the
                    // antagonist comes first.
                    if (_isMushBite && x.ScanDataType == ScanDataType.Antagonist)
                    {
                        int ySc = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
                        int overviewSc = ScanDataTypeSortOrder.IndexOf(ScanDataType.Overview);
                        if (ySc < overviewSc)
                        {
                            return 1;
                        }
                        else 
                        {
                            return -1;
                        }
                    }
                    else if (_isMushBite && y.ScanDataType == ScanDataType.Antagonist)
                    {
                        // Mirror case: the upper scan x stays before the lower antagonist only if
                        // x ranks below Overview.
                        int xSc = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
                        int overviewSc = ScanDataTypeSortOrder.IndexOf(ScanDataType.Overview);
                        if (xSc < overviewSc)
                        {
                            return -1;
                        }
                        else 
                        {
                            return 1;
                        }



                    }
                    return -1;
                }

                // Single-jaw scans precede scans that span both jaws.
                if (y.TeethInBothJaws)
                {
                    return -1;
                }
            }
            // always to antagonist in last place of the first jaw
            if (x.OnlyLowerTeeth)
            {
                // Lower-only sorts after upper-only, with the same mush-bite exception for
                // antagonists.
                if (y.OnlyUpperTeeth)
                {
                    if (_isMushBite && x.ScanDataType == ScanDataType.Antagonist)
                    {
                        int ySc = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
                        int overviewSc = ScanDataTypeSortOrder.IndexOf(ScanDataType.Overview);
                        if (ySc < overviewSc)
                        {
                            return 1;
                        }
                        else 
                        {
                            return -1;
                        }
                    }
                    else if (_isMushBite && y.ScanDataType == ScanDataType.Antagonist)
                    {
                        int xSc = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
                        int overviewSc = ScanDataTypeSortOrder.IndexOf(ScanDataType.Overview);
                        if (xSc < overviewSc)
                        {
                            return -1;
                        }
                        else 
                        {
                            return 1;
                        }

                    }
                    return 1;
                }

                if (y.TeethInBothJaws)
                {
                    return -1;
                }
            }
            // A both-jaw scan sorts after anything not spanning both jaws; for an upper-only or
            // lower-only x against a both-jaw y, the branches above have already returned -1.
            if (x.TeethInBothJaws && !y.TeethInBothJaws)
            {
                return 1;
            }

            int xScanPos = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
            int yScanPos = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
            // Unlisted types rank after all listed ones: with two listed types and an enum value
            // of 5 the rank is 2 + 5 = 7.
            if (xScanPos < 0) { xScanPos = ScanDataTypeSortOrder.Count + (int)x.ScanDataType; }
            if (yScanPos < 0) { yScanPos = ScanDataTypeSortOrder.Count + (int)y.ScanDataType; }

            // Only for equal ranks: more teeth come first, e.g. 3 teeth before 1, and two
            // single-tooth scans compare by extended tooth number. Equal counts other than 1
            // return 0 without the input-order fallback, and a definition with a teeth list
            // precedes one without.
            if (xScanPos == yScanPos && _putMultiTeethInFront)
            {
                if (x.Teeth != null && y.Teeth != null)
                {
                    if (x.Teeth.Count != y.Teeth.Count || x.Teeth.Count != 1)
                    {
                        return -x.Teeth.Count.CompareTo(y.Teeth.Count); // bigger counts will be inserted first
                    }
                    else
                    {
                        return ToothServices.TOOTH_NUMBER_TO_EXTENDED(x.ToothNumber[0]).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(y.ToothNumber[0]));
                    }
                }
                else if (x.Teeth != null && y.Teeth == null)
                {
                    return -1;
                }
                else if (x.Teeth == null && y.Teeth != null)
                {
                    return 1;
                }
            }
            // Remaining ties fall back to input order; when no copy is supplied, the ranks alone
            // decide.
            if (xScanPos == yScanPos && OrderInCaseOfInconsistencies != null)
            {
                return OrderInCaseOfInconsistencies.IndexOf(x) - OrderInCaseOfInconsistencies.IndexOf(y);
            }
            else
            {
                return xScanPos.CompareTo(yScanPos);
            }

        }
    }
}
