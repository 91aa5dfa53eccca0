/*
 * Window section for picking which food an autofeeder dispenses. UpdateValues caches the object
 * and builds the dropdown options: one for each unlocked food dispenser spec whose first item the
 * feeder can hold, plus a final "nothing" option. It then pushes the options and the current
 * choice to the dropdown on the render thread. A selection comes back through OnFoodSelected,
 * which writes the chosen id to the cached object's autofeeder on the model thread. UpdateValues
 * must therefore have run before any selection.
 */
using System.Collections.Generic;

namespace WindowComponents
{
    public class Autofeeder : Layout, IWindowComponent
    {
        DropdownWrapper foodSelector;
        TextWrapper status;
        ObjectData cachedAutofeederObject;

        public override void CreateUI()
        {
            base.CreateUI();
            id = GetInstanceID().ToString();

            Vertical()
                .Padding(19, 19, 0, 0)
                .ChildAlignment(UnityEngine.TextAnchor.UpperCenter)
                .OpenStyle(StyleSheet.MiniMiniTitle)
                    .Add<TextWrapper>()
                        .Text(SS.Get("autofeederFoodTypeTitle"))
                        .Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
                        .Margin(9, 0, 17, 2)
                        .FlexibleHeight(0)
                    .Finish()
                .CloseStyle()
                .OpenStyle(StyleSheet.WindowDropdown)
                    .Add(out foodSelector)
                        .SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
                        .SetItemStyle(StyleSheet.WindowDropdown)
                        .SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar)
                        .SetHeight(300)
                        .SetItemHeight(40)
                        .SetOnSelected(OnFoodSelected)
                        .Width(75)
                        .Height(40)
                    .Finish()
                .CloseStyle()
                .Add<Spacer>()
                    .Height(20)
                .Finish()
            .Finish();
        }

        public override void Style()
        {
            base.Style();
        }

        /// <summary>
        /// d.id is either a food item id or "nothing", and it is passed to SetFoodType unchanged.
        /// </summary>
        void OnFoodSelected(DropdownData d)
        {
            ModelThread.Do(() => 
            {
                cachedAutofeederObject.autofeeder.SetFoodType(d.id);
            });
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            if (cachedObject.autofeeder != null)
            {
                cachedAutofeederObject = cachedObject;
                var foodType = cachedObject.autofeeder.foodType;
                // A feeder with no food type is shown as "nothing", so it matches the option
                // appended last.
                if (foodType == null)
                {
                    foodType = "nothing";
                }

                DropdownData currentChoice = new DropdownData(foodType, SS.Get(foodType));
                List<DropdownData> allChoices = new List<DropdownData>();
                foreach (var foodDispenserSpec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("foodDispenser"))
                {
                    if (ModelThread.model.playerData.unlockableManager.IsUnlocked(foodDispenserSpec))
                    {
                        // Only the first entry in each dispenser's item box is offered. This
                        // assumes every food dispenser spec holds at least one item.
                        var foodInSpec = foodDispenserSpec.itemBox.items[0];
                        if (cachedObject.autofeeder.CanHaveItem(foodInSpec))
                        {
                            allChoices.Add(new DropdownData(foodInSpec, SS.Get(foodInSpec)));
                        }
                    }
                }

                // "nothing" is always appended last, so the dropdown never has an empty option
                // list.
                allChoices.Add(new DropdownData("nothing", SS.Get("nothing")));

                // The option list and current choice are built before this closure and captured by
                // it, so the render thread only applies finished values.
                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(true);
                    foodSelector.SetOptions(allChoices);
                    foodSelector.SetCurrentDropdownData(currentChoice);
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

        public void PostDismiss()
        {
        }
    }
}
