/*
 * Window section for a guest that shows the guest's recent thoughts, plus a set of debug controls.
 * The debug controls are a moodlet readout, a follow button and four buttons that each set one
 * need's moodlet to zero. CreateUI always builds every widget but hides the debug ones unless
 * showDebugInfo is on at that moment. UpdateValues caches the guest object for the buttons, reads
 * the strings, and applies them on the render thread.
 */
using UnityEngine;

namespace WindowComponents
{
    public class Guest : Layout, IWindowComponent
    {
        TextWrapper moodlets;
        TextWrapper recentThoughts;
        ObjectData currentObject;
        FlatTextButton followButton;
        FlatTextButton tired;
        FlatTextButton thirsty;
        FlatTextButton hungry;
        FlatTextButton needToilet;

        public override void CreateUI()
        {
            base.CreateUI();
            id = GetInstanceID().ToString();

            Vertical()
                .Add(out moodlets)
                    .Margin(20, 20, 30, 5)
                .Finish()
                .Add(out recentThoughts)
                    .Margin(20, 20, 11, 11)
                .Finish()
                .Add(out followButton)
                    .Text("FOLLOW")
                    .OnClick(Follow)
                    .Width(35)
                    .Height(20, false)
                .Finish()
                .Add(out tired)
                    .Text("TIRED")
                    .OnClick(Tired)
                    .Width(35)
                    .Height(20, false)
                .Finish()
                .Add(out thirsty)
                    .Text("THIRSTY")
                    .OnClick(Thirsty)
                    .Width(35)
                    .Height(20, false)
                .Finish()
                .Add(out hungry)
                    .Text("HUNGRY")
                    .OnClick(Hungry)
                    .Width(35)
                    .Height(20, false)
                .Finish()
                .Add(out needToilet)
                    .Text("NEED TOILET")
                    .OnClick(Toilet)
                    .Width(35)
                    .Height(20, false)
                .Finish()
            .Finish();

            // Debug visibility is decided only here, at creation. UpdateValues never shows or
            // hides these widgets again.
            if (!Parameters.values.showDebugInfo)
            {
                followButton.gameObject.SetActive(false);
                tired.gameObject.SetActive(false);
                thirsty.gameObject.SetActive(false);
                hungry.gameObject.SetActive(false);
                needToilet.gameObject.SetActive(false);
                moodlets.gameObject.SetActive(false);
            }
        }

        void Follow()
        {
            // Tells the scene's visual debugger which guest to follow, by uid.
            SingletonPrefab<Backbone>.instance.gameScene.visualDebugger.guestUID = currentObject.uid;
        }

        void Tired()
        {
            // Sets the energy moodlet to zero. The three handlers below do the same for thirst,
            // hunger and bladder.
            currentObject.guest.moodlets[GuestData.Moodlet.energy] = 0;
        }

        void Thirsty()
        {
            currentObject.guest.moodlets[GuestData.Moodlet.thirst] = 0;
        }

        void Hungry()
        {
            currentObject.guest.moodlets[GuestData.Moodlet.hunger] = 0;
        }

        void Toilet()
        {
            currentObject.guest.moodlets[GuestData.Moodlet.bladder] = 0;
        }

        public override void Style()
        {
            base.Style();
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            if (cachedObject.guest != null)
            {
                currentObject = cachedObject;
                var thoughtString = cachedObject.guest.GetRecentThoughts();
                var moodletsString = string.Empty;

                // The moodlet debug string is only built when debug info is on. Otherwise it stays
                // empty.
                if (Parameters.values.showDebugInfo)
                {
                    moodletsString = cachedObject.guest.GetMoodletDebugString();
                }

                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(true);
                    recentThoughts.Text(thoughtString);

                    // The flag is read again on the render thread, so the moodlet text is only
                    // written when debug info is on there.
                    if (Parameters.values.showDebugInfo)
                    {
                        moodlets.Text(moodletsString);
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

        public void PostDismiss()
        {
        }
    }
}
