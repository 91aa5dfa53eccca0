/*
 * Fills a scrolling ledger with LedgerRow rows. Tab 0 shows objects whose tank field is set,
 * listed with the animals hosted on them. Tab 1 shows animals with care stickers. Filter 1 narrows
 * either tab to problems and filter 2 to breeding. Each frame, Update queues model-thread work
 * that takes the next object from filterList and turns it into one or more LedgerRow.Data. It
 * posts them to the render thread, which writes them into rows in order and reuses rows from the
 * pool. When the list is exhausted, it is recomputed, rows beyond those written in the pass go
 * back to the pool, and both cursors restart at zero. The table thus keeps cycling and refreshing
 * in place. Changing tab or filter clears every row and restarts from the first object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stopwatch = System.Diagnostics.Stopwatch;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

using FastBitmask = System.UInt64;


public class LedgerTable : ScrollViewWrapperPanel
{
    /// <summary>
    /// Scale for the primary sort key in OrderBy. The primary key is multiplied by this and the
    /// name order is added. For example, health 50 gives 50*26^21 plus the name order, so a
    /// health-49 entry sorts ahead while the name order stays below 26^21.
    /// </summary>
    static double FirstOrder = Math.Pow(26, 21);
    public const float RowHeight = 40;
    const int FilterPeriod = 30;
    /// <summary>
    /// Matches the eight-column constraint of the contents grid in LedgerRow.
    /// </summary>
    public const int NumberOfItemsPerRow = 8;
    /// <summary>
    /// Tab 1 rows show at most this many stickers; GetDatas drops the rest after sorting.
    /// </summary>
    public const int NumberOfStickersPerRow = 6;

    List<LedgerRow> rows = new List<LedgerRow>();
    ObjectPoolContainer rowPool;
    OnceLayout table;
    int tab;
    int filter;
    /// <summary>
    /// Rebuilt on the model thread by DoFilterModelThread, sorted by OrderBy.
    /// </summary>
    List<ObjectData> filterList = new List<ObjectData>();
    /// <summary>
    /// The number of objects processed per Update; every assignment in this class sets it to 1.
    /// </summary>
    int rowsPerTick = 1;
    /// <summary>
    /// Model-thread cursor into filterList.
    /// </summary>
    int objectIndex;
    /// <summary>
    /// Render-thread cursor into rows. It is changed only inside RenderThread.Do, and it counts
    /// rows written in the current pass.
    /// </summary>
    int rowIndex;

    public override void CreateUI()
    {
        base.CreateUI();
        OpenStyle(StyleSheet.LedgerTable);
        AddScrollBar(8f).Anchor(0f, 1f, 0f, 1f).Finish();
        Add(out table).Anchor(UIAnchor.TopStretch).Finish();
        SetScrollableArea(table.rectTransform);
        Add(out rowPool).SetCreateMethod(CreateRow).Finish();
        CloseStyle();
    }

    public override void Style() 
    {
        OpenStyle(StyleSheet.LedgerTable);
        base.Style();
        CloseStyle();
    }

    void Update() {
        if (backbone.mainMenu != null && backbone.mainMenu.gameObject.activeSelf) {
            return;
        }

        ModelThread.Do(() => {
            for (int i = 0; i < rowsPerTick; ++i) {
                UpdateAnObject();
            }
        });

        // Rows decide their own visibility every frame from their screen position.
        foreach (LedgerRow row in rows) {
            row.ManualUpdate();
        }
    }

    internal void SetTab(int t) {
        // The assignment is queued on the model thread before the refilter is queued.
        ModelThread.Do(() => { tab = t; });
        DoFilterAfterButtonClicked();
    }

    internal void SetFilter(int f) {
        ModelThread.Do(() => { filter = f; });
        DoFilterAfterButtonClicked();
    }

    void UpdateAnObject() 
    {
        // End of a pass. The list is refiltered without clearing, then rows not rewritten in this
        // pass are returned. For example, if the last pass filled 12 rows and this one 9, rows 11,
        // 10 and 9 are pooled and the height shrinks by 3*40 = 120.
        if (objectIndex >= filterList.Count) {
            DoFilterModelThread(false, false);
            RenderThread.Do(() => { 
                while (rows.Count > rowIndex) {
                    rowPool.ReturnToPool(rows[rows.Count - 1]);
                    rows.RemoveAt(rows.Count - 1);
                    table.ReduceHeight(RowHeight);
                }
                rowIndex = 0;
            });
            objectIndex = 0;
            return;
        }

        // An object that has left the game world triggers a refilter and a restart from the first
        // object. Existing rows are kept and overwritten in place.
        if (filterList[objectIndex].inGameWorld) {
            List<LedgerRow.Data> datas = GetDatas(filterList[objectIndex]);
            RenderThread.Do(() => {
                // The table may be destroyed before this queued render work runs.
                if (IsDestroyed()) {
                    return;
                }

                LedgerRow lastRow = null;
                foreach (var data in datas) {
                    lastRow = GetRowAddIfReq();
                    // Rows are reused in order; SetData does nothing when the data matches what
                    // the row already shows.
                    lastRow.SetData(data);
                    rowIndex++;
                }
                
                if (lastRow != null) {
                    lastRow.ShowDivider(true);
                }
            });
            objectIndex++;
        } else {
            DoFilterModelThread(false, true);
        }
    }

    /// <summary>
    /// Builds the rows for one object; only the first row carries the portrait, name and tank link.
    /// On tab 0, hosted animals are split eight per row: 19 animals give rows of 8, 8 and 3. On tab
    /// 1, the sorted stickers fill a single row, because data is never reset, and the rest are
    /// dropped after six. An object with nothing to show still gets one portrait-only row.
    /// </summary>
    List<LedgerRow.Data> GetDatas(ObjectData o) 
    {
        IEnumerable<ObjectButton.Data> buttons = null;
        IEnumerable<StickerData> stickers = null;

        if (tab == 0) {
            if (filter == 1) {
                buttons = o.hosting.GetObjectsHostedOnMe().Where((child) => child.animal != null && ChildQualifiesAsProblem(child)).Select((child) => new ObjectButton.Data(child));
            } else if (filter == 2) {
                buttons = o.hosting.GetObjectsHostedOnMe().Where((child) => child.animal != null && ChildQualifiesAsBreeding(child)).Select((child) => new ObjectButton.Data(child));
            } else {
                buttons = o.hosting.GetObjectsHostedOnMe().Where((child) => child.animal != null).Select((child) => new ObjectButton.Data(child));
            }
        } else {
            if (filter == 1) {
                stickers = GetProblemStickers(o).OrderBy((s) => s.order);
            } else if (filter == 2) {
                stickers = GetBreedingStickers(o).OrderBy((s) => s.order);
            } else {
                stickers = GetAllStickers(o).OrderBy((s) => s.order);
            }
        }

        bool firstRow = true;

        List<LedgerRow.Data> datas = new List<LedgerRow.Data>();
        LedgerRow.Data  data = null;
        if (buttons != null) {
            foreach (var button in buttons) {
                if (data == null || data.contents.Count >= NumberOfItemsPerRow) {
                    data = new LedgerRow.Data();
                    datas.Add(data);
                    data.contents = new List<ObjectButton.Data>();
                    if (firstRow) {
                        data.mainPortrait = new ObjectButton.Data(o);
                        data.name = o.name;
                        if (o.animal != null) {
                            data.tankName = o.hosting.hostObject.name;
                            data.tankUID = o.hosting.hostObject.uid;
                        }
                        firstRow = false;
                    }
                }
                data.contents.Add(button);
            }
        }

        if (stickers != null) {
            foreach (StickerData sticker in stickers) {
                if (data == null) {
                    data = new LedgerRow.Data();
                    datas.Add(data);
                    data.stickers = new List<StickerData>(); 
                    if (firstRow) {
                        data.mainPortrait = new ObjectButton.Data(o);
                        data.name = o.name;
                        if (o.animal != null) {
                            data.tankName = o.hosting.hostObject.name;
                            data.tankUID = o.hosting.hostObject.uid;
                        }
                        firstRow = false;
                    }
                }
                data.stickers.Add(sticker);
                if (data.stickers.Count >= NumberOfStickersPerRow) {
                    break;
                }
            }
        }

        if (data == null) {
            data = new LedgerRow.Data();
            datas.Add(data);
            data.mainPortrait = new ObjectButton.Data(o);
            data.name = o.name;
            if (o.animal != null) {
                data.tankName = o.hosting.hostObject.name;
                data.tankUID = o.hosting.hostObject.uid;
            }
        }

        return datas;
    }

    /// <summary>
    /// Requires o.animal, which tab 1 filtering guarantees. Placement comes from the order values,
    /// because GetDatas sorts by them: the growth sticker at -10 leads the care requirements whose
    /// bonus is non-zero.
    /// </summary>
    IEnumerable<StickerData> GetProblemStickers(ObjectData o) 
    {
        var stats = o.animal.GetAnimalStats();
        if (o.animal.stage.growthTime > 0) {
            yield return o.animal.GetGrowthSticker().SetOrder(-10f);
        }
        foreach (StickerData data in stats.GetEnumerableCareRequirements().Where((req) => req.GetBonus(o) != 0f).Select((req) => req.GetSticker(o, o.GetSpec(), null))) {
            yield return data;
        }
    }

    /// <summary>
    /// With a baby stat, the baby (-10), number-of-babies (-9) and other non-zero care stickers are
    /// shown. Otherwise the breeder sticker (-10) is shown, and the hybridiser (-9) and care
    /// stickers are added only when a hybridiser exists. The growth sticker at -8 is added in both
    /// cases.
    /// </summary>
    IEnumerable<StickerData> GetBreedingStickers(ObjectData o) 
    {
        var stats = o.animal.GetAnimalStats();
        if (stats.baby != null) {
            yield return stats.baby.GetSticker(o, o.GetSpec(), null).SetOrder(-10f);
            yield return stats.numberOfBabies.GetSticker(o, o.GetSpec(), null).SetOrder(-9f);
            foreach (StickerData data in stats.GetEnumerableCareRequirements().Where((req) => req != stats.baby && req.GetBonus(o) != 0f).Select((req) => req.GetSticker(o, o.GetSpec(), null))) {
                yield return data;
            }
        } else {
            yield return stats.breeder.GetSticker(o, o.GetSpec(), null).SetOrder(-10f);

            if (stats.hybridiser != null) {
                yield return stats.hybridiser.GetSticker(o, o.GetSpec(), null).SetOrder(-9f);
                foreach (StickerData data in stats.GetEnumerableCareRequirements().Where((req) => req.GetBonus(o) != 0f).Select((req) => req.GetSticker(o, o.GetSpec(), null))) {
                    yield return data;
                }
            }
        }
        if (o.animal.stage.growthTime > 0) {
            yield return o.animal.GetGrowthSticker().SetOrder(-8f);
        }
    }

    IEnumerable<StickerData> GetAllStickers(ObjectData o) 
    {
        var stats = o.animal.GetAnimalStats();
        if (!AnimalStats.IsCareRequirementsDisabled()) {
            // Only requirements with a negative bonus are listed here. Eats and baby are excluded
            // from this loop and added separately with fixed orders.
            foreach (StickerData data in stats.GetEnumerableCareRequirements().Where((req) => req != stats.eats && req != stats.baby && req.GetBonus(o) < 0f).Select((req) => req.GetSticker(o, o.GetSpec(), null))) {
                yield return data;
            }
            if (stats.eats != null) {
                yield return stats.eats.GetSticker(o, o.GetSpec(), null).SetOrder(-10);
            }
        }
        if (o.animal.stage.growthTime > 0) {
            yield return o.animal.GetGrowthSticker().SetOrder(-9f);
        }
        if (stats.baby != null && o.animal.GetPercentageHealth() < stats.baby.GetDailySurvivalRate()) {
            yield return stats.baby.GetSticker(o, o.GetSpec(), null).SetOrder(-8);
        }
        if (stats.numberOfBabies != null) {
            // Order 500 sorts this last, so it is the first sticker dropped when more than six are
            // produced.
            yield return stats.numberOfBabies.GetSticker(o, o.GetSpec(), null).SetOrder(500);
        }

    }

    LedgerRow GetRowAddIfReq()
    {
        // Returns inside the loop, so at most one row is added per call. That is enough because
        // rowIndex advances by one per row written.
        while (rows.Count <= rowIndex) {
            LedgerRow row = rowPool.GetInstance<LedgerRow>(); 

            table.AddUIObject(row, RowHeight, false, false);
            rows.Add(row);

            // Scroll speed is 0.033 times the larger of the table and viewport heights, rounded
            // and capped. A 1200-unit table gives round(39.6) = 40 unless the cap is lower.
            SetScrollSpeed(Mathf.Min(Mathf.RoundToInt((Mathf.Max(table.rectTransform.rect.size.y, rectTransform.rect.size.y)) * 0.033f), Parameters.values.maxLedgerScrollSpeed));

            return row;
        }
        return rows[rowIndex];
    }

    LedgerRow CreateRow() 
    {
        OpenStyle(StyleSheet.GameUI);
        // Pool creation callback; new rows are created as children of the table.
        table.Add(out LedgerRow row).Height(20f, false).Finish();
        CloseStyle();
        return row;
    }

    void DoFilterAfterButtonClicked() 
    {
        ModelThread.Do(() => {
            DoFilterModelThread(true, true);
        });
    }

    /// <summary>
    /// Rebuilds the sorted filter list. With clearTable, used after button clicks, every row is
    /// pooled and the layout is reset. Otherwise, with startAtBeg, only the cursors restart, and
    /// existing rows are overwritten on the next pass.
    /// </summary>
    void DoFilterModelThread(bool clearTable, bool startAtBeg) {
        filterList.Clear();
        filterList = ModelThread.model.CycleObjects().Where((o) => MatchesFilter(o)).OrderBy((o) => OrderBy(o)).ToList();

        if (clearTable) {
            rowsPerTick = 1;
            objectIndex = 0;
            RenderThread.Do(() => {
                rowPool.ReturnAllToPool();
                table.ResetLayout();
                rows.Clear();
                rowIndex = 0;
            });
        } else {
            rowsPerTick = 1;
            if (startAtBeg) {
                objectIndex = 0;
                RenderThread.Do(() => {
                    rowIndex = 0;
                });
            }
        }
    }

    /// <summary>
    /// Objects outside the game world never match. Filters 1 and 2 on tab 0 need at least one
    /// qualifying hosted child; both kinds of child have an animal.
    /// </summary>
    bool MatchesFilter(ObjectData o) 
    {
        if (!o.inGameWorld) {
            return false;
        } else if (tab == 0 && o.tank != null) {
            if (filter == 1) {
                return o.hosting.GetObjectsHostedOnMe().FirstOrDefault((child) => ChildQualifiesAsProblem(child)) != null;
            } else if (filter == 2) {
                return o.hosting.GetObjectsHostedOnMe().FirstOrDefault((child) => ChildQualifiesAsBreeding(child)) != null;
            } else {
                return true;
            }
        } else if (tab == 1 && o.animal != null) {
            if (filter == 1) {
                return ChildQualifiesAsProblem(o);
            } else if (filter == 2) {
                var stats = o.animal.GetAnimalStats();
                return stats.baby != null || stats.breeder != null;
            } else {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With a baby stat, an animal counts as a problem when its health percentage is below the
    /// baby's daily survival rate. Otherwise it counts when its integer health is under 100 or it
    /// wants to grow but can't.
    /// </summary>
    bool ChildQualifiesAsProblem(ObjectData child) {
        if (child.animal == null) {
            return false;
        }
        AnimalStats stats = child.animal.GetAnimalStats();
        if (stats.baby != null) {
            return child.animal.GetPercentageHealth() < stats.baby.GetDailySurvivalRate();
        } else if (stats.breeder != null) {
            return child.animal.GetIntHealth() < 100 || child.animal.WantsToGrowButCant();
        } else {
            return child.animal.GetIntHealth() < 100 || child.animal.WantsToGrowButCant();
        }
    }

    bool ChildQualifiesAsBreeding(ObjectData child) {
        if (child.animal == null) {
            return false;
        }
        AnimalStats stats = child.animal.GetAnimalStats();
        return stats.baby != null || stats.breeder != null;
    }

    /// <summary>
    /// On tab 0, filters 1 and 2 call First(). MatchesFilter has already ensured at least one
    /// hosted animal for these filters. Entries sort by the lowest health or best breeding rank
    /// among hosted animals, then by name.
    /// </summary>
    double OrderBy(ObjectData o) 
    {
        if (tab == 0) {
            if (filter == 1) {
                return o.hosting.GetObjectsHostedOnMe().Where((child) => child.animal != null).Select((child) => (double)child.animal.GetIntHealth()).OrderBy((h) => h).First() * FirstOrder + o.nameOrder;
            } else if (filter == 2) {
                return o.hosting.GetObjectsHostedOnMe().Where((child) => child.animal != null).Select((child) => GenerateBreedingOrder(child)).OrderBy((b) => b).First() * FirstOrder + o.nameOrder;
            } else {
                return o.nameOrder;
            }
        } else {
            if (filter == 1) {
                return o.animal.GetIntHealth() * FirstOrder + o.nameSpecOrder;
            } else if (filter == 2) {
                return GenerateBreedingOrder(o) * FirstOrder + o.nameSpecOrder;
            } else {
                return o.nameSpecOrder;
            }
        }
    }

    /// <summary>
    /// Animals with a baby stat rank 0 and others rank 1, so baby animals sort first.
    /// </summary>
    double GenerateBreedingOrder(ObjectData child) 
    {
        if (child.animal.GetAnimalStats().baby != null) {
            return 0;
        } else {
            return 1;
        }
    }
}
