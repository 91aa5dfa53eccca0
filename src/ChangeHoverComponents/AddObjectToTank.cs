/*
 * Builds a hover panel that previews how a hovered tank's stats would change if the object or spec
 * the player is holding were added, and hides itself when the hovered object is not a tank.
 * CreateUI lays out a title, a row of six stat columns, a tags text and likes/dislikes sections,
 * and keeps a reference to each widget. UpdateValues works out the changes where it is called,
 * queues every text through one SetText batch, and then toggles visibility in a RenderThread.Do
 * call keyed by this instance's id. CreateUI must run before UpdateValues, because the widget
 * fields are only assigned there.
 */
using UnityEngine;

namespace ChangeHoverComponents
{
    public class AddObjectToTank : Layout, IChangeHoverComponent
    {
        StatColumn ecology;
        StatColumn science;
        StatColumn prestige;
        StatColumn bioload;
        StatColumn mechanical;
        StatColumn biological;
        TextWrapper tags;
        MiniTitle likesTitle;
        TextWrapper likes;
        MiniTitle dislikesTitle;
        TextWrapper dislikes;

        public override void CreateUI()
        {
            // The id is the key passed to each RenderThread.Do call below, and it comes from the
            // Unity instance ID, so each panel instance has its own key.
            id = GetInstanceID().ToString();

            base.CreateUI();
            Vertical()
                .Add<Spacer>()
                    .Height(18)
                .Finish()
                .Add<MiniTitle>()
                    .Text(SS.Get("changes"))
                    .Margin(10, 10, 0, 0)
                    .Padding(30, 30, 0, 0)
                .Finish()
                .Add<Layout>()
                    .Horizontal()
                    .DisableChildForceExpandWidth()
                    .Padding(30, 30, 0, 0)
                    .ChildAlignment(TextAnchor.UpperCenter)
                    .Width(100)
                    .OpenStyle(StyleSheet.ChangeHoverStatColumns)
                        .Add(out ecology)
                        .Finish()
                        .Add(out science)
                        .Finish()
                        .Add(out prestige)
                        .Finish()
                        .Add(out bioload)
                        .Finish()
                        .Add(out mechanical)
                        .Finish()
                        .Add(out biological)
                        .Finish()
                    .CloseStyle()
                .Finish()
                .Add(out tags)
                    .Margin(22, 22, 10, 20)
                .Finish()
                .OpenStyle(StyleSheet.LikesDislikes)
                    .Add(out likesTitle)
                        .Text(SS.Get("likes"))
                        .Margin(10, 10, 0, 0)
                        .Padding(30, 30, 0, 0)
                    .Finish()
                    .OpenStyle(StyleSheet.Likes)
                        .Add(out likes)
                            .Margin(22, 22, 10, 20)
                        .Finish()
                    .CloseStyle()
                    .Add(out dislikesTitle)
                        .Text(SS.Get("dislikes"))
                        .Margin(10, 10, 0, 0)
                        .Padding(30, 30, 0, 0)
                    .Finish()
                    .OpenStyle(StyleSheet.Dislikes)
                        .Add(out dislikes)
                            .Margin(22, 22, 10, 20)
                        .Finish()
                    .CloseStyle()
                .CloseStyle()
            .Finish();
        }

        public override void Style()
        {
            base.Style();
        }

        /// <summary>
        /// hoverObject is dereferenced straight away, so it must not be null. When both
        /// objectInHand and specInHand are given, the spec block runs second, so its values replace
        /// the object's values for each stat where the spec has that component. Tags always come
        /// from the spec in that case. For example, an object with mechanical 2 and a spec with
        /// mechanical 3 shows "+ 3.0".
        /// </summary>
        public void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand)
        {
            if (hoverObject.tank != null)
            {
                var setter = SetText.Get();

                // Store
                var tagsString = string.Empty;

                // Bioload
                var systemPool = ModelThread.model.systemManager.GetPoolByNodeObject(hoverObject);
                // This snapshot of the tank's current sums is the baseline for the three point
                // deltas. If ecology is 10 now and 14 with the addition, the column shows "+ 4".
                var currentPointSums = hoverObject.pointGenerator.GetPointSums();
                double sizeChange = 0;

                // Chemistry
                double mechanicalChange = 0;
                double biologicalChange = 0;

                // Statbuddies
                double ecologyChange = 0;
                double scienceChange = 0;
                double prestigeChange = 0;

                // Likes / Dislikes
                string likesString = null;
                string dislikesString = null;

                // Get all new values
                if (objectInHand != null)
                {
                    // Chemistry
                    if (objectInHand.chemistry != null)
                    {
                        mechanicalChange = objectInHand.chemistry.GetMechanical();
                        biologicalChange = objectInHand.chemistry.GetNitrateReacting();
                    }

                    // Bioload
                    if (objectInHand.animal != null)
                    {
                        // For a live object the bioload change is the animal's current size. The
                        // spec branch below uses startingSize instead.
                        sizeChange = objectInHand.animal.size;
                    }

                    // Statbuddies
                    if (objectInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
                    {
                        // GetPointSumsWithAddition gives the tank's totals as though objectInHand
                        // were already in it. Subtracting the current sums leaves only the
                        // contribution of the held object.
                        var pointSums = hoverObject.pointGenerator.GetPointSumsWithAddition(objectInHand);
                        ecologyChange = pointSums[PointType.Ecology] - currentPointSums[PointType.Ecology];
                        scienceChange = pointSums[PointType.Science] - currentPointSums[PointType.Science];
                        prestigeChange = pointSums[PointType.Prestige] - currentPointSums[PointType.Prestige];
                    }

                    // Store
                    tagsString = objectInHand.GetSpec().GetTagsString();
                }

                // Because this block runs after the objectInHand block, a non-null spec takes
                // priority for every field it sets.
                if (specInHand != null)
                {
                    // Chemistry
                    if (specInHand.chemistry != null)
                    {
                        mechanicalChange = specInHand.chemistry.mechanical;
                        biologicalChange = specInHand.chemistry.nitrateReacting;
                    }

                    // Bioload
                    if (specInHand.animal != null)
                    {
                        sizeChange = specInHand.animal.startingSize;
                    }

                    // Statbuddies
                    if (specInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
                    {
                        var pointSums = hoverObject.pointGenerator.GetPointSumsWithAddition(specInHand);
                        ecologyChange = pointSums[PointType.Ecology] - currentPointSums[PointType.Ecology];
                        scienceChange = pointSums[PointType.Science] - currentPointSums[PointType.Science];
                        prestigeChange = pointSums[PointType.Prestige] - currentPointSums[PointType.Prestige];
                    }

                    // Store
                    tagsString = specInHand.GetTagsString();
                }

                // Bioload
                if (systemPool.bioload + sizeChange > hoverObject.tank.GetVolume())
                {
                    // The size text turns red when the tank's current pool bioload plus the new
                    // size would exceed the tank volume. For example, bioload 40, size 15 and
                    // volume 50 give 55 > 50, so a red "+ 15" is shown. The last argument is true
                    // only for a positive change.
                    setter.Add(bioload, StatColumn.GetText("size", "<#f00>" + sizeChange.ToString("+ 0") + "</color>"), sizeChange > 0);
                }
                else
                {
                    setter.Add(bioload, StatColumn.GetText("size", sizeChange.ToString("+ 0")), sizeChange > 0);
                }

                // The chemistry values use one decimal place ("+ 0.0", e.g. 2.5 becomes "+ 2.5").
                // The point values below use whole numbers.
                setter.Add(mechanical, StatColumn.GetText("mechanical", mechanicalChange, "+ 0.0"), mechanicalChange > 0);
                setter.Add(biological, StatColumn.GetText("biological", biologicalChange, "+ 0.0"), biologicalChange > 0);
                setter.Add(ecology, StatColumn.GetText("ecology", ecologyChange, "+ 0"), ecologyChange > 0);
                setter.Add(science, StatColumn.GetText("science", scienceChange, "+ 0"), scienceChange > 0);
                setter.Add(prestige, StatColumn.GetText("prestige", prestigeChange, "+ 0"), prestigeChange > 0);
                setter.Add(likes, likesString, likesString != null && likesString != string.Empty);
                setter.Add(dislikes, dislikesString, dislikesString != null && dislikesString != string.Empty);
                setter.Add(tags, tagsString, tags != null);
                // This hands the queued text updates to the render thread in one go, so the
                // widgets are not written from the thread that computed the values.
                setter.DoOnRenderThread(0);

                // On the render thread, the panel is shown, and each likes/dislikes title is
                // visible only when its string is neither null nor empty.
                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(true);

                    likesTitle.gameObject.SetActive(likesString != null && likesString != string.Empty);
                    dislikesTitle.gameObject.SetActive(dislikesString != null && dislikesString != string.Empty);
                });
            }
            else
            {
                // A hovered object without a tank hides the whole panel.
                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(false);
                });
            }
        }

        string SetChangeTags(string text)
        {
            return text;
        }
    }
}
