/*
 * Pairs a game object with the fixed-time stamp at which it is due to be revealed and a kind read
 * from its name. Comparison uses only that stamp, so sorting these puts the earliest reveal first.
 * GetItemType turns a lower-cased name into a kind by the first word that matches.
 */
using System;
using RoR2;
using UnityEngine;

namespace ScannerPlusOne
{
    // An interactable that gets its icon once the scanner pulse reaches it; the nearest reveal sorts first.
    public class PendingRevealInteractable : IComparable<PendingRevealInteractable>
    {
        public enum ItemType
        {
            Barrel,
            ItemChest,
            EquipmentChest,
            Drone,
            Turret,
            LunarChest,
            Multi,
            Rusty,
            Shrine,
            Duplicator,
            NewtAltar,
            Teleporter,
            Invalid
        }

        public GameObject gameObject;
        public Run.FixedTimeStamp time;
        public ItemType itemType;

        public PendingRevealInteractable(GameObject gameObject, Run.FixedTimeStamp time, ItemType itemType)
        {
            this.gameObject = gameObject;
            this.time = time;
            this.itemType = itemType;
        }

        /// <summary>
        /// Only the time stamps are compared, so gameObject and itemType never break a tie. A null
        /// other throws rather than sorting first.
        /// </summary>
        public int CompareTo(PendingRevealInteractable other)
        {
            return time.CompareTo(other.time);
        }

        // Takes a lower-cased name, alone or as "name (type)". Several names hold another kind's
        // word (equipmentdronebroken, multishopequipmentterminal, lunarchest), so the order matters.
        public static ItemType GetItemType(string item)
        {
            // Example: multishopequipmentterminal contains both multishop and equipment, and
            // testing multishop first gives Multi rather than EquipmentChest.
            if (item.Contains("multishop")) return ItemType.Multi;
            if (item.Contains("drone")) return ItemType.Drone;
            if (item.Contains("turret")) return ItemType.Turret;
            if (item.Contains("equipment")) return ItemType.EquipmentChest;
            // Example: lunarchest is tested ahead of the general chest test, which would otherwise
            // claim it as ItemChest.
            if (item.Contains("lunarchest")) return ItemType.LunarChest;
            if (item.Contains("barrel")) return ItemType.Barrel;
            if (item.Contains("chest")) return ItemType.ItemChest;
            if (item.Contains("shrine")) return ItemType.Shrine;
            if (item.Contains("duplicator")) return ItemType.Duplicator;
            // Contains is case-sensitive, so a name that was not lower-cased, such as Lockbox,
            // falls through to Invalid.
            if (item.Contains("lockbox")) return ItemType.Rusty;
            if (item.Contains("newtstatue")) return ItemType.NewtAltar;
            if (item.Contains("teleporter")) return ItemType.Teleporter;
            return ItemType.Invalid;
        }
    }
}
