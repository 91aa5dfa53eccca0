/*
 * Window section for editing a podium's talk schedule. It shows one dropdown row per scheduled
 * day, an add button, and a line saying when the next talk happens. Rows are TalkSelector
 * instances taken from an object pool and kept in talkSelectorList in display order, with each
 * row's list index equal to its schedule day. Add and remove change the rows immediately and queue
 * the matching schedule change on the model thread; a selection only queues the model change.
 * UpdateValues later brings the row count back in line with the schedule. The first row, made in
 * CreateUI, has its remove button hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WindowComponents
{
    public class Podium : Layout, IWindowComponent
    {
        /// <summary>
        /// One schedule row, made of a talk dropdown and a remove button. SetParent and
        /// SetTalkChoices must both have run before its handlers fire, since they use parent,
        /// cachedPodiumObject and dayNumber.
        /// </summary>
        public class TalkSelector : UIObject
        {
            Podium parent;
            DropdownWrapper dropdown;
            FlatImageButton removeButton;
            ObjectData cachedPodiumObject;
            /// <summary>
            /// The schedule index this row edits. It is reassigned on every SetTalkChoices call.
            /// </summary>
            int dayNumber;

            public override void CreateUI()
            {
                OpenStyle(StyleSheet.WindowDropdown)
                    .Add(out dropdown)
                        .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
                        .SetItemStyle(StyleSheet.WindowDropdown)
                        .SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar)
                        .SetItemHeight(40)
                        .SetOnSelected(OnTalkOptionSelected)
                        .Anchor(AnchorPresets.TopStretch)
                        .Offset(0, 40, 0, 0)
                    .Finish()
                .CloseStyle()
                    .OpenStyle(StyleSheet.WindowDropdownButtonBackground)
                        .Add(out removeButton)
                            .Image("minus")
                            .Tooltip("talkRemove")
                            .OnClick(RemoveTalk)
                            .Anchor(AnchorPresets.BottomStretch)
                            .Pivot(AnchorPresets.MiddleRight)
                            .Width(40)
                        .Finish()
                .CloseStyle();
            }

            public override void Style()
            {
            }

            public void SetParent(Podium parent)
            {
                this.parent = parent;
            }

            void OnTalkOptionSelected(DropdownData d)
            {
                ModelThread.Do(() => 
                {
                    // d.context holds the TalkData for real talks. The "talkNone" option is built
                    // without a context argument.
                    cachedPodiumObject.podium.SetTalkOnDay((TalkData)d.context, dayNumber);
                });
            }

            public void SetTalkChoices(ObjectData cachedObject, DropdownData currentTalk, int dayNumber, List<DropdownData> talkChoices)
            {
                this.cachedPodiumObject = cachedObject;
                this.dayNumber = dayNumber;
                dropdown.SetOptions(talkChoices);
                dropdown.SetCurrentDropdownData(currentTalk);
            }

            void RemoveTalk()
            {
                parent.RemoveTalk(this);
            }

            /// <summary>
            /// Hiding the remove button keeps this row from being removed. Only the row created in
            /// CreateUI gets this call.
            /// </summary>
            internal void SetFirst()
            {
                removeButton.gameObject.SetActive(false);
            }
        }

        ObjectPoolContainer talkSelectorPool;
        List<TalkSelector> talkSelectorList;
        TextWrapper daysUntilNext;
        FlatImageButton addTalkButton;
        ObjectData cachedPodiumObject;

        public override void CreateUI()
        {
            base.CreateUI();
            // The pool is created before the layout, with CreateTalkSelector as its factory, so
            // rows can be drawn from it afterwards.
            Add(out talkSelectorPool).SetCreateMethod(CreateTalkSelector);
            id = GetInstanceID().ToString();

            Vertical()
                .Padding(19, 19, 0, 0)
                .ChildAlignment(TextAnchor.UpperCenter)
                .OpenStyle(StyleSheet.StaffTitle)
                    .OpenStyle(StyleSheet.StaffSubTitle)
                        .Add<TextWrapper>()
                            .Text(SS.Get("talkSchedule"))
                            .Alignment(TMPro.TextAlignmentOptions.Midline)
                            .Margin(0, 0, 22, 2)
                            .FlexibleHeight(0)
                        .Finish()
                    .CloseStyle()
                .CloseStyle()
                .OpenStyle(StyleSheet.MiniTitle)
                    .Add<BackgroundImage>()
                        .FixedHeight(1)
                    .Finish()
                .CloseStyle()
                .OpenStyle(StyleSheet.WindowDropdownButtonBackground)
                    .Add(out addTalkButton)
                        .Image("thinplus", 0.7f)
                        .Tooltip("talkAdd")
                        .OnClick(AddTalk)
                        .Height(40)
                    .Finish()
                .CloseStyle()
                .OpenStyle(StyleSheet.NextTalk)
                    .Add(out daysUntilNext)
                        .Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
                        .Margin(9, 0, 17, 2)
                        .FlexibleHeight(0)
                    .Finish()
                .CloseStyle()
                .Add<Spacer>()
                    .Height(20)
                .Finish()
            .Finish();

            // The first row is created and placed here, so the section always starts with one
            // non-removable row.
            talkSelectorList = new List<TalkSelector>();
            var firstTalkSelector = talkSelectorPool.GetInstance<TalkSelector>();
            firstTalkSelector.SetFirst();
            MoveToEndOfList(firstTalkSelector);
            talkSelectorList.Add(firstTalkSelector);
        }

        /// <summary>
        /// The row is reparented to this layout and inserted at the add button's sibling index.
        /// That pushes the button down one place, so rows stay above it in the order they were
        /// added.
        /// </summary>
        void MoveToEndOfList(TalkSelector firstTalkSelector)
        {
            firstTalkSelector.rectTransform.SetParent(rectTransform);
            firstTalkSelector.rectTransform.SetSiblingIndex(addTalkButton.rectTransform.GetSiblingIndex());
        }

        public override void Style()
        {
            base.Style();
        }

        /// <summary>
        /// Pool factory: adds a 40-high TalkSelector under this layout and links it back to this
        /// podium for RemoveTalk.
        /// </summary>
        UIObject CreateTalkSelector()
        {
            var selector = Add<TalkSelector>();
            selector.Height(40);
            selector.SetParent(this);
            selector.Finish();
            return selector;
        }

        /// <summary>
        /// The row appears at once, and a null entry is appended to the schedule on the model
        /// thread. UpdateValues then shows that null day as "talkNone".
        /// </summary>
        void AddTalk()
        {
            AddTalkButton();
            ModelThread.Do(() =>
            {
                cachedPodiumObject.podium.talkSchedule.Add(null);
            });
        }

        void AddTalkButton()
        {
            var talkSelector = talkSelectorPool.GetInstance<TalkSelector>();
            MoveToEndOfList(talkSelector);
            talkSelectorList.Add(talkSelector);
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            if (cachedObject.podium != null)
            {
                int daysUntil;
                cachedPodiumObject = cachedObject;
                var talkChoices = new List<DropdownData>();
                // "talkNone" is always the first choice, so every row can be cleared.
                talkChoices.Add(new DropdownData("talkNone", SS.Get("talkNone")));
                foreach (var talk in cachedPodiumObject.podium.GetAvailableTalks())
                {
                    talkChoices.Add(new DropdownData(talk.name + talk.insert, talk.GetDisplayString(true), talk));
                }

                var currentTalks = ListPool<DropdownData>.GetList();
                var numberOfTalks = cachedPodiumObject.podium.GetScheduleCount();
                for (int i = 0; i < numberOfTalks; i++)
                {
                    var talk = cachedObject.podium.GetTalkForDay(i);
                    // The dropdown key is the talk name plus insert, or "talkNone" for an empty
                    // day. The display text is built the same way.
                    currentTalks.Add(new DropdownData(talk == null ? "talkNone" : talk.name + talk.insert, talk == null ? SS.Get("talkNone") : talk.GetDisplayString(true)));
                }
                // A timer of zero or more gives the sentinel -1, shown as "talk is underway". The
                // -2 branch below is reached only if GetDaysUntilNextTalk returns -2.
                if (cachedObject.podium.timer >= 0)
                {
                    daysUntil = -1;
                }
                else
                {
                    daysUntil = cachedObject.podium.GetDaysUntilNextTalk();
                }

                // This matches the rows to the schedule length. For example, with 3 scheduled days
                // and 1 row, two rows are added. With 1 day and 3 rows, the rows at index 1 and
                // beyond are removed.
                RenderThread.Do(id, () =>
                {
                    int i = 0;
                    for (i = 0; i < numberOfTalks; i++)
                    {
                        if (talkSelectorList.Count > i)
                        {
                            talkSelectorList[i].SetTalkChoices(cachedPodiumObject, currentTalks[i], i, talkChoices);
                        }
                        else
                        {
                            AddTalkButton();
                            talkSelectorList[i].SetTalkChoices(cachedPodiumObject, currentTalks[i], i, talkChoices);
                        }
                    }

                    // i is not incremented, because each removal shrinks the list and moves the
                    // next trailing row into index i.
                    while (i < talkSelectorList.Count)
                    {
                        RemoveTalkSelector(talkSelectorList[i]);
                    }

                    // The pooled list is returned only after the loop above has read it, so this
                    // has to stay inside the closure.
                    ExtensionMethods.ReturnToListPool(currentTalks);
                    gameObject.SetActive(true);

                    if (daysUntil == -2)
                    {
                        daysUntilNext.Text(string.Empty);
                    }
                    else if (daysUntil == -1)
                    {
                        daysUntilNext.Text(SS.Get("talkIsUnderway"));
                    }
                    else if (daysUntil == 0)
                    {
                        daysUntilNext.Text(SS.Get("nextTalkIsToday"));
                    }
                    else
                    {
                        // The remaining count is turned into a day count through DayTick before it
                        // is formatted into the text.
                        daysUntilNext.Text(SS.Get("xDaysUntilNextTalk", new DayTick(daysUntil, 0).ToDays()));
                    }
                });
            }
            else
            {
                RenderThread.Do(id, () =>
                {
                    gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// The row's index is also the schedule index, so the same position is removed from the
        /// model on the model thread.
        /// </summary>
        void RemoveTalk(TalkSelector talkSelector)
        {
            int talkIndex = RemoveTalkSelector(talkSelector);

            ModelThread.Do(() =>
            {
                cachedPodiumObject.podium.RemoveTalkFromSchedule(talkIndex);
            });
        }

        /// <summary>
        /// The row goes back to the pool before IndexOf, which still finds it because the list has
        /// not changed yet. A row that is not in the list gives -1.
        /// </summary>
        int RemoveTalkSelector(TalkSelector talkSelector)
        {
            talkSelectorPool.ReturnToPool(talkSelector);
            int talkIndex = talkSelectorList.IndexOf(talkSelector);
            talkSelectorList.Remove(talkSelector);
            return talkIndex;
        }

        public void PostDismiss()
        {
        }
    }
}
