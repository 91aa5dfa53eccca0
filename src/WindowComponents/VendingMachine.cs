/*
 * Window section showing a vending machine's cost, price, profit and profit per day, with arrow
 * buttons that change the price. The price lives in the model's playerData.values under the
 * machine's spec id, so all machines of one spec share a single price. UpdateValues caches the
 * object, reads the strings and the price, and pushes them to the render thread. The arrow
 * handlers change the stored value on the model thread using the object cached by the most recent
 * UpdateValues.
 */
using System.Linq;

namespace WindowComponents
{
    public class VendingMachine : Layout, IWindowComponent
    {
        ObjectData currentObject;
        TextWrapper cost;
        TextWrapper price;

        TextWrapper profit;
        TextWrapper profitPerDay;
        TextWrapper details;

        public override void CreateUI()
        {
            base.CreateUI();
            id = GetInstanceID().ToString();

            Vertical()
                .DisableChildForceExpandWidth()
                .DisableChildForceExpandHeight()
                .ChildAlignment(UnityEngine.TextAnchor.UpperCenter)
                .Padding(0, 0, 5, 5)
                .Anchor(AnchorPresets.StretchTop)
                .Width(288)
                .OpenStyle(StyleSheet.VendingMachinePriceText)
                .Add(out cost)
                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                .Finish()
                    .Add<Layout>()
                        .Horizontal()
                        .DisableChildForceExpandWidth()
                        .DisableChildForceExpandHeight()
                        .Padding(20, 20, 0, 0)
                        .ChildAlignment(UnityEngine.TextAnchor.MiddleCenter)
                        .Height(44)
                        .OpenStyle(StyleSheet.VendingMachinePriceToggle)
                            .Add<TextWrapper>()
                                .Text(SS.Get("priceLabel"))
                                .Alignment(TMPro.TextAlignmentOptions.Midline)
                                .Height(44)
                                .Width(100)
                            .Finish()
                            .Add<FlatImageButton>()
                                .Image("arrow_button2", 0.5f)
                                .Rotate(180)
                                .OnClick(DecreasePrice)
                                .Height(44)
                                .Width(20)
                                .SoundId("change_price")
                            .Finish()
                            .Add(out price)
                                .Alignment(TMPro.TextAlignmentOptions.Midline)
                                .Height(44)
                                .Width(50)
                            .Finish()
                            .Add<FlatImageButton>()
                                .Image("arrow_button2", 0.5f)
                                .Rotate(0)
                                .OnClick(IncreasePrice)
                                .Height(44)
                                .Width(20)
                                .SoundId("change_price")
                            .Finish()
                        .CloseStyle()
                    .Finish()
                .Add(out profit)
                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                .Finish()
                .Add(out profitPerDay)
                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                    .Margin(0, 0, 15, 5)
                .Finish()
                .CloseStyle()
            .Finish();
        }

        public override void Style()
        {
            base.Style();
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            // A null object, an object without a vending machine, or a missing model all hide the
            // section.
            if (cachedObject != null && cachedObject.vendingMachine != null && ModelThread.model != null)
            {
                currentObject = cachedObject;
                var costString = cachedObject.vendingMachine.GetCostString();
                // The price is looked up by spec id, not per object.
                var priceValue = ModelThread.model.playerData.values[cachedObject.specId];
                var profitString = cachedObject.vendingMachine.GetProfitString();
                var profitPerDayString = cachedObject.vendingMachine.GetProfitPerDayString();

                RenderThread.Do(id, () => 
                {
                    cost.Text(costString);
                    // The raw price value is formatted with Utility.GetMoneyString before it is
                    // displayed.
                    price.Text(Utility.GetMoneyString(priceValue, 0.78f));
                    profit.Text(profitString);
                    profitPerDay.Text(profitPerDayString);

                    gameObject.SetActive(true);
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
        /// Each click adds one. Only the decrease has a floor.
        /// </summary>
        void IncreasePrice()
        {
            ModelThread.Do(() =>
            {
                ModelThread.model.playerData.values[currentObject.specId]++;
            });
        }

        void DecreasePrice()
        {
            ModelThread.Do(() =>
            {
                // The price never drops below minVendingMachinePrice. For example, with a minimum
                // of 1 and a price of 1, Max(1, 0) keeps it at 1.
                ModelThread.model.playerData.values[currentObject.specId]
                    = UnityEngine.Mathf.Max(Parameters.values.minVendingMachinePrice, ModelThread.model.playerData.values[currentObject.specId] - 1);
            });
        }

        public void PostDismiss()
        {
        }
    }
}
