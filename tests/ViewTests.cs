/*
 * Builds the plug-in's views and checks how they are laid out and how they behave. One test covers
 * the layer the model viewer picks from the layer names. Another covers the rows and columns of
 * the details table. A third covers what the colour row's Apply button passes to its callbacks for
 * a good hex and for a bad one.
 */
using System.Collections.Generic;
using ComfortMagicBubbles.Integrations.Unity;
using ComfortMagicBubbles.Ui;
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace ComfortMagicBubbles.Tests
{
    /// <summary>The plug-in's views built on the engine stand-in: the viewer's layer, the details table, the colour row.</summary>
    public class ViewTests
    {
        [Fact]
        public void ViewerSceneTakesTheHighestUnnamedLayerAndFallsBackToTheTopOne()
        {
            try
            {
                // With layer 31 named, the viewer has to pick the highest unnamed layer, 30.
                LayerMask.SetLayerName(31, "taken");
                using (IModelScene scene = ViewerScene.Make(model => new GameObject(model), new ViewerSettings()))
                    Assert.Equal(30, scene.Layer);

                // Once 24 to 31 are all named there is no free layer, so the viewer falls back to
                // the top layer, 31.
                for (int layer = 24; layer <= 31; layer++) LayerMask.SetLayerName(layer, "taken");
                using (IModelScene scene = ViewerScene.Make(model => new GameObject(model), new ViewerSettings()))
                    Assert.Equal(31, scene.Layer);
            }
            finally
            {
                // Clears the names so that later tests start with these layers unnamed.
                for (int layer = 24; layer <= 31; layer++) LayerMask.SetLayerName(layer, null);
            }
        }

        [Fact]
        public void DetailsViewGivesAMaxColumnOnlyToGroupsWithAMaxValue()
        {
            var withMax = new DetailGroup("Armour");
            withMax.Add("Defence", "10", "22");
            withMax.Add("Weight", "5");
            var plain = new DetailGroup("Food");
            plain.Add("Health", "20");

            // Traced: view[0] is the Armour heading and view[4] is the Food heading, so the rows
            // sit at 1 to 3 and 5.
            VisualElement view = DetailsView.Build(new List<DetailGroup> { withMax, plain }, "Now", "Max");

            // Armour heading, column header, two rows; Food heading, one row.
            Assert.Equal(6, view.childCount);
            // The header row has an empty first cell, which sits above the row labels.
            Assert.Equal(new[] { "", "Now", "Max" }, Texts(view[1]));
            Assert.Equal(new[] { "Defence", "10", "22" }, Texts(view[2]));
            // The Weight row gives no max value, so it gets only two cells even though its group
            // has the Max column.
            Assert.Equal(new[] { "Weight", "5" }, Texts(view[3]));
            Assert.Equal(new[] { "Health", "20" }, Texts(view[5]));
        }

        private static List<string> Texts(VisualElement row)
        {
            var texts = new List<string>();
            // Every cell must be a Label, or the cast throws.
            foreach (VisualElement cell in row.Children()) texts.Add(((Label)cell).text);
            return texts;
        }

        [Fact]
        public void ColourApplySavesATypedHexAndTurnsDefaultOffButKeepsThePickerColourForABadHex()
        {
            var hexes = new List<string>();
            var useGame = new List<bool>();
            // The two callbacks record every value passed to them, so the test can count the
            // calls.
            var row = new BubbleRowPage("Yourself", true, "#FFFFFF", useGame.Add, hexes.Add);
            var kind = new BubbleKindPage("Staff of Shield", 100, false, _ => { }, _ => { },
                new List<BubbleRowPage> { row }, 100, _ => { }, null);
            // key => key returns each text key unchanged, so the test reads the raw keys.
            VisualElement root = BubblesTabView.Build(key => key, new BubblesPage(new List<BubbleKindPage> { kind }));

            root.Q<Button>("CmbPick_Yourself").Click();
            root.Q<TextField>("CmbHex_Yourself").value = "ff8800";
            root.Q<Button>("CmbApply_Yourself").Click();
            // "ff8800" has no # and is lower case, and it is saved as "#FF8800".
            Assert.Equal(new[] { "#FF8800" }, hexes);
            Assert.Equal(new[] { false }, useGame);

            root.Q<Button>("CmbPick_Yourself").Click();
            root.Q<TextField>("CmbHex_Yourself").value = "#F80";
            root.Q<Button>("CmbApply_Yourself").Click();
            // "#F80" is rejected, and Apply saves the picker's colour instead, which is still
            // #FF8800 from the first apply.
            Assert.Equal(new[] { "#FF8800", "#FF8800" }, hexes);
            // After the bad hex, the use-game callback is not called again.
            Assert.Single(useGame);
        }
    }
}
