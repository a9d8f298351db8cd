using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.UI;
using ScannerPlusOne.Example;
using Xunit;

namespace ScannerPlusOne.Tests
{
    // One class, so that xunit runs the tests one at a time: the stand-ins keep static state.
    public class ScannerPlusOneTests : IDisposable
    {
        private const string configPath = "BepInEx/config/com.MiteFen.ScannerPlusOne.cfg";
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test creates its own
        /// randomly named folder under the temp path.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public ScannerPlusOneTests()
        {
            // This must come before Reset and LoadPlugin so that the relative configPath resolves
            // inside this test's own folder.
            Directory.SetCurrentDirectory(folder);
            StandIns.Reset();
        }

        public void Dispose()
        {
            // Stepping out first means the folder being deleted is no longer the working
            // directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
        }

        private static ChestRevealer scan(params string[] stage)
        {
            Stage.LoadPlugin();
            ChestRevealer revealer = Stage.Build(stage);
            Stage.Scan(revealer);
            return revealer;
        }

        private static string chatFor(params string[] stage)
        {
            // The extra Reset lets one test call this several times. Single throws unless the one
            // pulse added exactly one chat message.
            StandIns.Reset();
            scan(stage);
            return Chat.messages.Single();
        }

        private static string[] pings()
        {
            // Pings are listed in the order the indicators were created, which the icon test
            // expects to be nearest first.
            return PingIndicator.instancesList.Select(Stage.Describe).ToArray();
        }

        private static string[] questionMarks()
        {
            return ChestRevealer.questionMarks.Select(g => g.name).ToArray();
        }

        [Fact]
        public void FirstStartWritesEverySettingAtItsDefaultAndAnEditIsReadOnTheNextStart()
        {
            Stage.LoadPlugin();
            string[] lines = File.ReadAllLines(configPath);

            // The three section headers are expected in this order.
            Assert.Equal(new[] { "[1. Turn on/off components]", "[2. ScannerChat]", "[3. ScannerIcons]" }, lines.Where(l => l.StartsWith("[")));
            Assert.Contains("# Whether money barrels should show up on the scanner.", lines);
            int[] settings = Enumerable.Range(0, lines.Length).Where(i => lines[i].Contains(" = ")).ToArray();
            // Each of the 36 settings must be preceded by its "# Default value:" line. That line
            // must match the written value, so the first start writes every setting at its
            // default.
            Assert.Equal(36, settings.Length);
            Assert.All(settings, i => Assert.Equal("# Default value: " + lines[i].Split(" = ")[1], lines[i - 1]));

            // This changes IconTransparency from 122 to 255. The second start must read 255 and
            // also leave it in the file rather than rewriting the default.
            File.WriteAllLines(configPath, lines.Select(l => l == "IconTransparency = 122" ? "IconTransparency = 255" : l));
            Stage.LoadPlugin();

            Assert.Equal(255, ScannerPlusOne.IconTransparency.Value);
            Assert.Contains("IconTransparency = 255", File.ReadAllLines(configPath));
        }

        [Fact]
        public void ScannerChatTellsWhatIsLeftByKindAndNothingWhenOff()
        {
            // stage.txt is read from the test binaries' folder.
            ChestRevealer revealer = scan(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "stage.txt")));

            Assert.Equal(new[] { "<color=#8296ae><color=#f9da0c>2 chests</color> and <color=#f9da0c>1 multishop</color> left.\n"
                + "<color=#ff8019>1 equipment barrel</color> left.\n<color=#6d523b>1 shrine</color> left.\n"
                + "<color=#005919>1 drone</color> and <color=#005919>1 turret</color> left.</color>" }, Chat.messages);

            // The player is dead: the camera has no target body.
            CameraRigController.readOnlyInstancesList[0].targetBody = null;
            // The first Scan left the next pulse due at the point where it stopped, so this Scan
            // pulses once more. Even with no target body, it must post the same message again.
            Stage.Scan(revealer);
            Assert.Equal(new[] { Chat.messages[0], Chat.messages[0] }, Chat.messages);

            // With chat off, the third pulse must add nothing, so the count stays at 2.
            ScannerPlusOne.UseScannerChat.Value = false;
            Stage.Scan(revealer);
            Assert.Equal(2, Chat.messages.Count);
        }

        [Fact]
        public void LegacyChatCountsGoldTreasuresEquipmentAndLunar()
        {
            Stage.LoadPlugin();
            // LegacyMode is set after LoadPlugin but before the scan, so the pulse must already
            // use it.
            ScannerPlusOne.LegacyMode.Value = true;
            Stage.Scan(Stage.Build(new[] { "Chest1 1 0 0", "GoldChest 2 0 0", "ShrineChance 3 0 0", "MultiShopTerminal 4 0 0", "MultiShopTerminal 5 0 0",
                "MultiShopTerminal 6 0 0", "EquipmentBarrel 7 0 0", "LunarChest 8 0 0", "LunarChest 9 0 0" }));

            Assert.Equal("<color=#8296ae><color=#dbd451>5 gold</color> treasures left (of those <color=#ff7f00>1 equipment</color> barrel).\n"
                + "<color=#5d60cc>2 lunar</color> treasures left.</color>", Chat.messages.Single());
        }

        [Fact]
        public void IconsShowEachKindsIconAndColourNearestFirstAndThePulseEffectSpawns()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);

            // At pulseTravelSpeed 120, the pulse reaches Chest1 at about 0.08 s, the shrine at
            // 0.83 s, the drone at 1 s and the teleporter at 1.67 s. All four lie within the 500
            // radius and inside one 10 s interval.
            scan("Teleporter1 0 0 -200", "EquipmentDroneBroken -120 0 0", "ShrineChance 0 0 100", "Chest1 10 0 0");

            // Alpha 7A is 122, the default IconTransparency.
            Assert.Equal(new[] { "Chest1 texInventoryIconOutlined #F9DA0C7A", "ShrineChance texShrineIconOutlined #6D523B7A",
                "EquipmentDroneBroken texDroneIconOutlined #0059197A", "Teleporter1 texTeleporterIconOutlined #5908087A" }, pings());
            // The scale is 500, from radius 500 times pulseEffectScale 1, and the origin is the
            // player body at the world origin.
            Assert.Contains("Effect: RadarScannerPulse at (0.0, 0.0, 0.0), scale 500", output.ToString());
            // With icons on, which is the default, nothing is expected to become a question mark.
            Assert.Empty(questionMarks());
        }

        [Fact]
        public void HiddenKindsAreQuestionMarksOnlyWhenShowQuestionMarksIsOn()
        {
            Stage.LoadPlugin();
            ScannerPlusOne.ShowChests.Value = false;
            ChestRevealer revealer = Stage.Build(new[] { "Barrel1 20 0 0", "Scrapper 30 0 0", "Chest1 10 0 0" });
            Stage.Scan(revealer);

            // Question marks come in pulse-arrival order, from Chest1 at 10 through Barrel1 at 20
            // to Scrapper at 30.
            Assert.Equal(new[] { "Chest1", "Barrel1", "Scrapper" }, questionMarks());

            ScannerPlusOne.ShowQuestionMarks.Value = false;
            Stage.Scan(revealer);

            // The second pulse must add no question marks once ShowQuestionMarks is off.
            Assert.Equal(3, questionMarks().Length);
            Assert.Empty(pings());
        }

        [Fact]
        public void IconsOffRunsTheGamesOwnPulse()
        {
            Stage.LoadPlugin();
            ScannerPlusOne.UseScannerIcons.Value = false;
            Stage.Scan(Stage.Build(new[] { "Chest1 10 0 0", "Scrapper 5 0 0" }));

            // Scrapper at 5 is reached at about 0.04 s, before Chest1 at 10 (about 0.08 s), so it
            // is revealed first.
            Assert.Equal(new[] { "Scrapper", "Chest1" }, questionMarks());
            Assert.Empty(pings());
        }

        [Fact]
        public void ItemTypeTellsNamesThatHoldAnotherKindsWord()
        {
            // Each name contains another kind's word: "equipmentdronebroken" holds "equipment" and
            // "multishopequipmentterminal" holds "equipment". The inputs are lowercased and may
            // carry the " (ror2.purchaseinteraction)" suffix.
            Assert.Equal(PendingRevealInteractable.ItemType.Drone, PendingRevealInteractable.GetItemType("equipmentdronebroken (ror2.purchaseinteraction)"));
            Assert.Equal(PendingRevealInteractable.ItemType.Multi, PendingRevealInteractable.GetItemType("multishopequipmentterminal"));
            Assert.Equal(PendingRevealInteractable.ItemType.EquipmentChest, PendingRevealInteractable.GetItemType("equipmentbarrel"));
            Assert.Equal(PendingRevealInteractable.ItemType.LunarChest, PendingRevealInteractable.GetItemType("lunarchest (ror2.purchaseinteraction)"));
            Assert.Equal(PendingRevealInteractable.ItemType.Barrel, PendingRevealInteractable.GetItemType("barrel1"));
            Assert.Equal(PendingRevealInteractable.ItemType.Invalid, PendingRevealInteractable.GetItemType("scrapper (ror2.purchaseinteraction)"));
        }

        [Fact]
        public void ChatCountsSingularPluralMultishopTriosAndNothingLeft()
        {
            // Six terminals of mixed kinds must count as 2 multishops, one for each three
            // terminals.
            Assert.Equal("<color=#8296ae><color=#f9da0c>1 chest</color> and <color=#f9da0c>2 multishops</color> left.</color>",
                chatFor("Chest1 1 0 0", "MultiShopTerminal 2 0 0", "MultiShopTerminal 3 0 0", "MultiShopTerminal 4 0 0",
                    "MultiShopLargeTerminal 5 0 0", "MultiShopLargeTerminal 6 0 0", "MultiShopEquipmentTerminal 7 0 0"));
            // Scrapper and Barrel1 must count as nothing wanted.
            Assert.Equal("<color=#8296ae>There's nothing left you want.</color>", chatFor("Scrapper 1 0 0", "Barrel1 2 0 0"));
        }

        [Fact]
        public void ColourSettingWithoutHashIsRead()
        {
            Stage.LoadPlugin();
            // The colour is set without the leading '#'; the icon must still get F9DA0C, with the
            // default alpha 7A.
            ScannerPlusOne.ChestColor.Value = "f9da0c";
            Stage.Scan(Stage.Build(new[] { "Chest2 10 0 0" }));

            Assert.Equal(new[] { "Chest2 texInventoryIconOutlined #F9DA0C7A" }, pings());
        }
    }
}
