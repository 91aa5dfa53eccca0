/*
 * Builds a table of daily money totals. It has one text row per entry in rowStrings, and each row
 * holds a localized label followed by one indented column per day of stored money history.
 * CreateUI must run first: it takes rows from a pool, leaves out the equipment-parts row when
 * IsDLCPresent reports the DLC missing, and sets alternating backgrounds. UpdateValues later
 * checks for changed history inside ModelThread.Do and writes the row text inside RenderThread.Do.
 * Both loops walk rowStrings with the same skipping rule, so rows[i - skipCount] maps a string
 * index back to its created row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

#pragma warning disable
public class CashflowContent : LayoutPanel {

    /// <summary>
    /// Holds the created rows in display order. Its count is rowStrings.Length minus the skipped
    /// rows, and UpdateValues indexes it by string index minus skips.
    /// </summary>
    private List<TextWrapperPanel> rows = new List<TextWrapperPanel>();
    private ObjectPoolContainer rowPool;

    public override void CreateUI() {
        base.CreateUI();

        // The pool builds each row through CreateRow, so every row gets that method's styles, left
        // margin and 33-unit height.
        Add(out rowPool).SetCreateMethod(CreateRow).Finish();

        Vertical().DisableChildForceExpandHeight().Height(614f);

        // Holds indexes into rowStrings that get no row. It must be filled before the loop below
        // and before any UpdateValues call, because both read it.
        skipRows = new HashSet<int>();

        // Index 7 is the equipment-parts row, and without the DLC it is left out of the table.
        if (!ModelThread.model.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy)) {
            skipRows.Add(7);
        }

        int skipCount = 0;
        for (int i = 0; i < rowStrings.Length; i++) {
            if (skipRows.Contains(i)) {
                skipCount++;
                // Skipping advances i by one extra step, so at i = 7 the loop goes straight on to
                // build the row for string 8.
                i++;
            }
            
            TextWrapperPanel row = rowPool.GetInstance<TextWrapperPanel>();
            rows.Add(row);
            row.rectTransform.SetParent(rectTransform, false);

            // Striping is chosen so the last row is always highlighted. With fifteen rows (an odd
            // count) the right term is false, so odd visible indices lose the image and rows 0, 2
            // … 14 keep it. With fourteen rows after skipping 7 the right term is true, so even
            // visible indices lose it and rows 1, 3 … 13 keep it.
            if (((i - skipCount) % 2 != 0) ^ (((rowStrings.Length - skipRows.Count) % 2) == 0)) { //this is gross, i'm so sorry
                row.image.enabled = false;
            } else {
                row.image.enabled = true;
            }
        }
    }

    public override void Style() {
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// Serves as the pool's factory. It opens three styles, adds a left-aligned text row with a
    /// 20-unit left margin and 33-unit height, then closes the styles again so the style stack is
    /// left as it was.
    /// </summary>
    private UIObject CreateRow() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        OpenStyle(StyleSheet.CashflowText);

        TextWrapperPanel row;
        Add(out row).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(20f, 0f, 0f, 0f).Height(33f).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        return row;
    }

    /// <summary>
    /// Holds localization keys, one per row. GetRowData picks values by the same index, so
    /// inserting or reordering entries shifts every value and the skip index 7.
    /// </summary>
    private static string[] rowStrings  = new string[] {
        "cashflowHeading0",
        "cashflowHeading1",
        "cashflowHeading2",
        "cashflowHeading3",
        "cashflowHeading4",
        "cashflowHeading5",
        "cashflowHeading6",
        "cashflowEquipmentParts",
        "cashflowHeading0",
        "cashflowHeading8",
        "cashflowHeading9",
        "cashflowLivestock",
        "cashflowHeading10",
        "cashflowHeading0",
        "cashflowHeading11"
    };

    private Color positiveColor = Utility.ColorFromHex(0xA2FF26_FF);
    private Color negativeColor = Utility.ColorFromHex(0xFF3333_FF);

    /// <summary>
    /// Sets the indent of the first day column in em. Each later column moves right by NextIndent,
    /// giving 54, 78, 102 and so on.
    /// </summary>
    const float FirstIndent = 54;
    const float NextIndent = 24;

    /// <summary>
    /// Does nothing unless IsMoneyHistoryChanged reports a change. The history and first day are
    /// read inside ModelThread.Do, and the captured values are then used to build text inside
    /// RenderThread.Do.
    /// </summary>
    internal void UpdateValues() {
        ModelThread.Do(() => {
            if (ModelThread.model.playerData.resources.IsMoneyHistoryChanged()) {
                var allHistories = ModelThread.model.playerData.resources.GetMoneyHistory();
                var firstDay = ModelThread.model.playerData.resources.GetFirstDayOfHistory();
                RenderThread.Do(() => {
                    int skipCount = 0;
                    for (int i = 0; i < rowStrings.Length; i++) {
                        if (skipRows.Contains(i)) {
                            skipCount++;
                            i++;
                        }

                        // Text is built from the string index i, so values stay aligned with
                        // labels even after a skipped row. rows[i - skipCount] gives that row's
                        // position in the created list.
                        rows[i - skipCount].Text(GenerateRowText(i, allHistories, firstDay));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Returns row i's label followed by one column per history entry. Column j is dated firstDay +
    /// j, so with firstDay 4 and three entries the columns show days 4, 5 and 6.
    /// </summary>
    string GenerateRowText(int i, List<AutoPrimitiveDictionary<ResourceData.MoneyType, int>> allHistories, int firstDay) {
        string text;
        // Row 1 gets the daily-grant label only when entry price is off and a grant above zero is
        // set. Its values sum ticket and grant money either way.
        if (i == 1 && ModelThread.model.gameParameters.noEntrancePrice && ModelThread.model.gameParameters.dailyGrant > 0) {
            text = "cashflowDailyGrant"; 
        } else {
            text = rowStrings[i];
        }
        string result = SS.Get(text);

        float indent = FirstIndent;
        for (int j = 0; j < allHistories.Count; j++) {
            result += GetIndent(indent, GetRowData(i, allHistories[j], firstDay + j));
            indent += NextIndent;
        }

        return result;
    }

    /// <summary>
    /// Wraps data in a TextMeshPro indent tag, so each day column starts at a fixed em offset
    /// whatever the label's length.
    /// </summary>
    string GetIndent(float indent, string data) {
        return ExtensionMethods.Insert("<indent={0}em>{1}</indent>", indent, data);
    }

    /// <summary>
    /// Maps a row index to one day's value. Rows 0 to 3, 5 to 7, 9, 11, 12 and 14 have values; any
    /// other index returns an empty string, so that row shows only its label. Row 9 adds revenue
    /// and expenses, so revenue 500 and expenses -300 give 200. Row 14 adds building and livestock
    /// on top of that.
    /// </summary>
    string GetRowData(int i, AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory, int day) {
        if (i == 0) { //Day header
            return SS.Get("dayX", day);
        } else if (i == 1) { //Income
            return GetMoneyString(dayHistory[ResourceData.MoneyType.EntranceTickets] + dayHistory[ResourceData.MoneyType.DailyGrant]);
        } else if (i == 2) { //Food
            return GetMoneyString(dayHistory[ResourceData.MoneyType.FoodAndDrinkSales] + dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts]);
        } else if (i == 3) { //Shop
            return GetMoneyString(dayHistory[ResourceData.MoneyType.GiftShopSales] + dayHistory[ResourceData.MoneyType.GiftShopCosts]);
        } else if (i == 5) { //Salaries
            return GetMoneyString(dayHistory[ResourceData.MoneyType.StaffSalaries]);
        } else if (i == 6) { //Animal Food
            return GetMoneyString(dayHistory[ResourceData.MoneyType.AnimalFood]);
        } else if (i == 7) {//Equipment Parts
            return GetMoneyString(dayHistory[ResourceData.MoneyType.EquipmentParts]);
        } else if (i == 9) { //Total
            return GetMoneyString((GetRevenue(dayHistory) + GetExpenses(dayHistory)));
        } else if(i == 11) { //Livestock
            return GetMoneyString(dayHistory[ResourceData.MoneyType.Livestock]);
        } else if (i == 12) { //Construction
            return GetMoneyString(dayHistory[ResourceData.MoneyType.Building]);
        } else if (i == 14) { //Net Total
            return GetMoneyString((GetRevenue(dayHistory) + GetExpenses(dayHistory) + dayHistory[ResourceData.MoneyType.Building]) + dayHistory[ResourceData.MoneyType.Livestock]);
        }

        return String.Empty;
    }

    /// <summary>
    /// Zero shows as a blank cell rather than a coloured 0. Positive amounts use positiveColor and
    /// negative ones use negativeColor.
    /// </summary>
    string GetMoneyString(int i) {
        if (i == 0) {
            return String.Empty;
        }
        return Utility.GetMoneyString(i, 0.8f).ColoriseText(i >= 0 ? (Color?) positiveColor : negativeColor);
    }

    /// <summary>
    /// Sums the five running-cost entries used by rows 9 and 14. Building and livestock are kept
    /// out and are added only in row 14.
    /// </summary>
    int GetExpenses(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory) {
        return (dayHistory[ResourceData.MoneyType.StaffSalaries]
                        + dayHistory[ResourceData.MoneyType.AnimalFood]
                        + dayHistory[ResourceData.MoneyType.EquipmentParts]
                        + dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts]
                        + dayHistory[ResourceData.MoneyType.GiftShopCosts]);
    }

    /// <summary>
    /// Sums the four income entries, which match the income parts of rows 1 to 3.
    /// </summary>
    int GetRevenue(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory) {
        return (dayHistory[ResourceData.MoneyType.EntranceTickets]
                        + dayHistory[ResourceData.MoneyType.FoodAndDrinkSales]
                        + dayHistory[ResourceData.MoneyType.GiftShopSales]
                        + dayHistory[ResourceData.MoneyType.DailyGrant]);
    }



    HashSet<int> skipRows;
    internal void PostDismiss() {
        
    }
}
