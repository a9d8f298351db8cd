/*
 * Twelve public integer tallies, one per kind of counted interactable, each starting at zero; the
 * class has no logic, so whatever code fills it decides what each number means.
 */
namespace ScannerPlusOne
{
    // What one scanner pulse counts for the chat message.
    public class ChatTreasureInfo
    {
        public int goldTreasureCount;
        public int equipmentTreasureCount;
        public int lunarTreasureCount;
        public int multishopCount;
        public int moneyBarrelsCount;
        public int itemTreasureCount;
        public int dronesCount;
        public int turretsCount;
        public int shrineCount;
        public int duplicatorCount;
        public int rustyCount;
        public int newtAltarCount;
    }
}
