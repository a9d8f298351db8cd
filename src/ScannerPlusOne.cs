/*
 * Replaces the game's scanner pulse with one that, on each pulse, visits every tracked instance of
 * each IInteractable type in the game assembly that says it should show on the scanner. For each
 * object it sorts it into a kind by its lowercased name through
 * PendingRevealInteractable.GetItemType, adds it to a ChatTreasureInfo tally, and either queues a
 * timed custom reveal in interactableList or passes it to the game's own question-mark reveal
 * list. The StaticFixedUpdate hook then empties interactableList in time order and builds a
 * coloured ping indicator for each entry whose time has passed. Static ConfigWrapper fields,
 * filled by InitConfig at the start of Awake, decide which parts run and how icons and chat lines
 * look.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace ScannerPlusOne
{
    /// <summary>
    /// BepInEx will not load the plugin unless R2API is present, and the Reflection helpers used
    /// throughout for private game fields come from R2API.Utils.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.MiteFen.ScannerPlusOne", "ScannerPlusOne", "2.0.0")]
    public class ScannerPlusOne : BaseUnityPlugin
    {
        /// <summary>
        /// The settings are static and read through .Value at the point of use, so the hooks pick
        /// up the current setting on every pulse rather than once at load.
        /// </summary>
        public static ConfigWrapper<bool> UseScannerChat;
        public static ConfigWrapper<bool> UseScannerIcons;
        public static ConfigWrapper<bool> ShowQuestionMarks;
        public static ConfigWrapper<int> IconTransparency;
        public static ConfigWrapper<bool> ShowBarrels;
        /// <summary>
        /// Each colour string serves two purposes: getColorFromHex parses it for ping sprites and
        /// adds a missing leading #, while the chat builder inserts the same string as written into
        /// rich-text color tags.
        /// </summary>
        public static ConfigWrapper<String> BarrelColor;
        public static ConfigWrapper<bool> ShowChests;
        public static ConfigWrapper<String> ChestColor;
        public static ConfigWrapper<bool> ShowEquipment;
        public static ConfigWrapper<String> EquipmentColor;
        public static ConfigWrapper<bool> ShowLunarChests;
        public static ConfigWrapper<String> LunarChestColor;
        public static ConfigWrapper<bool> ShowShrines;
        public static ConfigWrapper<String> ShrineColor;
        public static ConfigWrapper<bool> ShowDrones;
        public static ConfigWrapper<String> DroneColor;
        public static ConfigWrapper<bool> ShowTurrets;
        public static ConfigWrapper<String> TurretColor;
        public static ConfigWrapper<bool> ShowDuplicator;
        public static ConfigWrapper<String> DuplicatorColor;
        public static ConfigWrapper<bool> ShowRusty;
        public static ConfigWrapper<String> RustyColor;
        public static ConfigWrapper<bool> ShowNewtAltar;
        public static ConfigWrapper<String> NewtAltarColor;
        public static ConfigWrapper<bool> ShowTeleporter;
        public static ConfigWrapper<String> TeleporterColor;
        /// <summary>
        /// Switches both the counting (addTreasureInfoLegacy) and the message
        /// (constructTreasuresLeftStringLegacy) together, so tally and formatter always match; the
        /// Show*Chat toggles apply only when this is off.
        /// </summary>
        public static ConfigWrapper<bool> LegacyMode;
        public static ConfigWrapper<bool> ShowBarrelsChat;
        public static ConfigWrapper<bool> ShowChestsChat;
        public static ConfigWrapper<bool> ShowEquipmentChat;
        public static ConfigWrapper<bool> ShowLunarChestsChat;
        public static ConfigWrapper<bool> ShowShrinesChat;
        public static ConfigWrapper<bool> ShowDronesAndTurretsChat;
        public static ConfigWrapper<bool> ShowDuplicatorChat;
        public static ConfigWrapper<bool> ShowRustyChat;
        public static ConfigWrapper<bool> ShowNewtAltarChat;

        /// <summary>
        /// Registers every key under its section with a description and default value. Both hooks
        /// dereference these fields, so this must run before either hook fires, which is why Awake
        /// calls it first.
        /// </summary>
        public void InitConfig()
        {
            // These two switches gate everything else: with chat off no tally is printed, and with
            // icons off no custom pings or question marks are queued and the game's own Pulse runs
            // instead.
            UseScannerChat = Config.Wrap<bool>("1. Turn on/off components", "UseScannerChat", "The scanner tells you in the chat how many gold purchaseables (chests, equipment barrels and chance shrines) and lunar chests are left.", true);
            UseScannerIcons = Config.Wrap<bool>("1. Turn on/off components", "UseScannerIcons", "Instead of question marks, the scanner reveals what kind of interactable (e.g. chest, duplicator, teleporter etc) there really are.", true);

            ShowQuestionMarks = Config.Wrap<bool>("3. ScannerIcons", "ShowQuestionMarks", "If this is turned on, hidden scanner icons will not simply be gone, but instead appear as question marks.", true);
            // getColorFromHex divides this by 255 to get sprite alpha, so the default 122 gives
            // about 0.478; the value is used as given, with no clamping in this code.
            IconTransparency = Config.Wrap<int>("3. ScannerIcons", "IconTransparency", "Determine the transparency of the scanner icons. Valid values range from 0 to 255. O being fully transparent and 255 being fully opaque.", 122);
            ShowBarrels = Config.Wrap<bool>("3. ScannerIcons", "ShowBarrels", "Whether money barrels should show up on the scanner.", false);
            BarrelColor = Config.Wrap<String>("3. ScannerIcons", "BarrelColor", "Color for the money barrel icon (chest) that shows up on the scanner.", "#05cea5");
            ShowChests = Config.Wrap<bool>("3. ScannerIcons", "ShowChests", "Whether money chests should show up on the scanner.", true);
            ChestColor = Config.Wrap<String>("3. ScannerIcons", "ChestColor", "Color for the chest icon (chest) that shows up on the scanner.", "#f9da0c");
            ShowEquipment = Config.Wrap<bool>("3. ScannerIcons", "ShowEquipment", "Whether equipment barrels should show up on the scanner.", true);
            EquipmentColor = Config.Wrap<String>("3. ScannerIcons", "EquipmentColor", "Color for the equipment barrel icon (chest) that shows up on the scanner.", "#ff8019");
            ShowLunarChests = Config.Wrap<bool>("3. ScannerIcons", "ShowLunarChests", "Whether lunar chests should show up on the scanner.", true);
            LunarChestColor = Config.Wrap<String>("3. ScannerIcons", "LunarChestColor", "Color for the lunar chest icon (chest) that shows up on the scanner.", "#1822ad");
            ShowShrines = Config.Wrap<bool>("3. ScannerIcons", "ShowShrines", "Whether shrines should show up on the scanner.", true);
            ShrineColor = Config.Wrap<String>("3. ScannerIcons", "ShrineColor", "Color for the shrine icon (shrine) that shows up on the scanner.", "#6d523b");
            ShowDrones = Config.Wrap<bool>("3. ScannerIcons", "ShowDrones", "Whether drones should show up on the scanner.", true);
            DroneColor = Config.Wrap<String>("3. ScannerIcons", "DroneColor", "Color for the drone icon (drone) that shows up on the scanner.", "#005919");
            ShowTurrets = Config.Wrap<bool>("3. ScannerIcons", "ShowTurrets", "Whether turrets should show up on the scanner.", true);
            TurretColor = Config.Wrap<String>("3. ScannerIcons", "TurretColor", "Color for the turret icon (drone) that shows up on the scanner.", "#005919");
            ShowDuplicator = Config.Wrap<bool>("3. ScannerIcons", "ShowDuplicator", "Whether duplicators should show up on the scanner.", true);
            DuplicatorColor = Config.Wrap<String>("3. ScannerIcons", "DuplicatorColor", "Color for the duplicator icon (chest) that shows up on the scanner.", "#538daa");
            ShowRusty = Config.Wrap<bool>("3. ScannerIcons", "ShowRusty", "Whether Rusty Boxes should show up on the scanner.", true);
            RustyColor = Config.Wrap<String>("3. ScannerIcons", "RustyColor", "Color for the Rusty Lockbox icon (chest) that shows up on the scanner.", "#eaeaea");
            ShowNewtAltar = Config.Wrap<bool>("3. ScannerIcons", "ShowNewtAltar", "Whether newt altars should show up on the scanner.", false);
            NewtAltarColor = Config.Wrap<String>("3. ScannerIcons", "NewtAltarColor", "Color for the newt altar icon (teleporter icon, because too many chest icons and it basically is a teleporter) that shows up on the scanner.", "#1139ff");
            ShowTeleporter = Config.Wrap<bool>("3. ScannerIcons", "ShowTeleporter", "Whether the teleporter should show up on the scanner.", true);
            TeleporterColor = Config.Wrap<String>("3. ScannerIcons", "TeleporterColor", "Color for the Teleporter icon (teleporter) that shows up on the scanner.", "#590808");

            LegacyMode = Config.Wrap<bool>("2. ScannerChat", "LegacyMode", "Whether to use the Scanner's chat message settings from before v2.0.0", false);
            ShowBarrelsChat = Config.Wrap<bool>("2. ScannerChat", "ShowBarrelsChat", "Whether to add money barrels to the scanner chat notification.", false);
            ShowChestsChat = Config.Wrap<bool>("2. ScannerChat", "ShowChestsChat", "Whether to add chests to the scanner chat notification.", true);
            ShowEquipmentChat = Config.Wrap<bool>("2. ScannerChat", "ShowEquipmentChat", "Whether to add equipment barrels to the scanner chat notification.", true);
            ShowLunarChestsChat = Config.Wrap<bool>("2. ScannerChat", "ShowLunarChestsChat", "Whether to add lunar chests to the scanner chat notification.", false);
            ShowShrinesChat = Config.Wrap<bool>("2. ScannerChat", "ShowShrinesChat", "Whether to add shrines to the scanner chat notification.", true);
            ShowDronesAndTurretsChat = Config.Wrap<bool>("2. ScannerChat", "ShowDronesAndTurretsChat", "Whether to add drones and turrets to the scanner chat notification.", true);
            ShowDuplicatorChat = Config.Wrap<bool>("2. ScannerChat", "ShowDuplicatorChat", "Whether to add duplicators to the scanner chat notification.", false);
            ShowRustyChat = Config.Wrap<bool>("2. ScannerChat", "ShowRustyChat", "Whether to add rusty lockbox to the scanner chat notification.", false);
            ShowNewtAltarChat = Config.Wrap<bool>("2. ScannerChat", "ShowNewtAltarChat", "Whether to add newt altars to the scanner chat notification.", false);
        }

        /// <summary>
        /// Unity calls this once when the plugin loads. After reading config it installs two hooks:
        /// one fully replaces ChestRevealer.FixedUpdate, and the other runs after the original
        /// static update.
        /// </summary>
        public void Awake()
        {
            InitConfig();

            // orig is never called, so the game's per-revealer pulse logic does not run. The pulse
            // timer is rebuilt here from the private nextPulse field.
            On.RoR2.ChestRevealer.FixedUpdate += (orig, self) =>
            {
                // nextPulse is private, hence the reflection read. Returning early while it has
                // not passed limits the whole scan below to once per pulseInterval.
                var nextPulse = Reflection.GetFieldValue<Run.FixedTimeStamp>(self, "nextPulse");

                if (!nextPulse.hasPassed)
                    return;

                // The next pulse is scheduled before scanning, measured from now. If pulseInterval
                // were 10, a pulse at t=30 would schedule the next at t=40.
                Reflection.SetFieldValue(self, "nextPulse", Run.FixedTimeStamp.now + self.pulseInterval);
                    
                // A fresh tally is made for each pulse, so chat counts reflect only objects that
                // are scannable at this moment.
                ChatTreasureInfo cti = new ChatTreasureInfo();
                
                //Hidden scanner versions
                interactableList = new List<PendingRevealInteractable>();

                // The reassignment just above discards any reveals still pending from the previous
                // pulse. The first camera rig's target body, when there is one, is the origin for
                // reveal timing; with no rig, or a destroyed or missing body (Unity's bool
                // conversion), the revealer's own position is used instead.
                var targetBody = CameraRigController.readOnlyInstancesList.Count > 0 ? Reflection.GetFieldValue<CharacterBody>(CameraRigController.readOnlyInstancesList[0], "targetBody") : null;
                var targetPosition = targetBody ? targetBody.footPosition : self.transform.position;

                // The type list is rebuilt by reflection on every pulse. It includes IInteractable
                // itself and any abstract types, because IsAssignableFrom is true for them.
                var types = typeof(ChestRevealer).Assembly.GetTypes().Where(t => typeof(IInteractable).IsAssignableFrom(t)).ToArray();

                for (int i = 0; i < types.Length; i++)
                {
                    // Each tracked object is treated as a MonoBehaviour so that its transform,
                    // gameObject and name are reachable for classification and timing.
                    foreach (MonoBehaviour monoBehaviour in InstanceTracker.FindInstancesEnumerable(types[i]))
                    {
                        // Objects that the game itself would hide from the scanner are neither
                        // counted for chat nor revealed.
                        if (((IInteractable)monoBehaviour).ShouldShowOnScanner())
                        {
                            // Classification rests on this string. Unity's ToString for a
                            // component gives the GameObject name followed by the component type
                            // in parentheses; lowercasing makes the substring tests in GetItemType
                            // and the legacy counter case-insensitive.
                            string purchaseable = monoBehaviour.ToString().ToLower();
                            
                            //Scanner Chat message
                            if (UseScannerChat.Value)
                            {
                                // The legacy and new counters fill different fields of the same
                                // ChatTreasureInfo; printChatTreasureInfo checks LegacyMode again
                                // to choose the formatter that reads those fields.
                                if(LegacyMode.Value)
                                {
                                    addTreasureInfoLegacy(cti, purchaseable);
                                }
                                else
                                {
                                    addTreasureInfo(cti, purchaseable);
                                }
                            }

                            //Scanner icons
                            if (UseScannerIcons.Value)
                            {
                                PendingRevealInteractable.ItemType item = PendingRevealInteractable.GetItemType(purchaseable);

                                // Kinds turned off in config, and anything GetItemType cannot
                                // place, get no custom ping. With ShowQuestionMarks on they fall
                                // back to the game's own unknown marker; otherwise they do not
                                // appear on the scanner at all.
                                if (skipInstance(item))
                                {
                                    if (ShowQuestionMarks.Value)
                                    {
                                        addQuestionMark(self, monoBehaviour.transform);
                                    }
                                    // This skips only the timed reveal for this object. Chat
                                    // counting has already happened above, so hidden kinds still
                                    // appear in the chat summary.
                                    continue;
                                }

                                // The reveal delay is the distance divided by pulseTravelSpeed, so
                                // each ping appears as the wave passes the object. At 40 units
                                // with speed 20, the reveal is due 2 seconds from now.
                                float sqrDistance = (monoBehaviour.transform.position - targetPosition).sqrMagnitude;
                                float secondsPerUnit = 1f / self.pulseTravelSpeed;

                                float seconds = Mathf.Sqrt(sqrDistance) * secondsPerUnit;

                                // Each entry records the object, its due time and the kind already
                                // resolved, so the ping builder does not repeat the distance
                                // maths.
                                PendingRevealInteractable pending = new PendingRevealInteractable(monoBehaviour.gameObject, Run.FixedTimeStamp.now + seconds, item);

                                interactableList.Add(pending);
                            }
                        }
                    }
                }

                // With icons on, Pulse only spawns the wave effect; the reveals come from
                // interactableList and any question marks queued during the scan. With icons off,
                // the revealer's own Pulse runs as usual.
                if (UseScannerIcons.Value)
                {
                    Pulse(self, types);
                }
                else
                {
                    self.Pulse();
                }

                // The chat summary is posted once per pulse, after every object has been tallied.
                if (UseScannerChat.Value) printChatTreasureInfo(cti);
            };

            // Runs the game's static update first, then releases custom reveals whose time has
            // come. It needs a camera target, so pings are only created while a local view exists.
            On.RoR2.ChestRevealer.StaticFixedUpdate += (orig) =>
            {
                orig.Invoke();

                //Create delayed Pings
                if (CameraRigController.readOnlyInstancesList.Count > 0)
                {
                    var targetBody = Reflection.GetFieldValue<CharacterBody>(CameraRigController.readOnlyInstancesList[0], "targetBody");
                    
                    if (targetBody)
                    {
                        // The loop treats index 0 as the next due entry, so it depends on
                        // PendingRevealInteractable ordering earliest time first. It stops at the
                        // first entry that is not yet due, leaving later entries for a later
                        // frame.
                        interactableList.Sort();

                        while (interactableList.Count > 0)
                        {
                            PendingRevealInteractable pending = interactableList[0];
                            
                            if (!pending.time.hasPassed)
                            {
                                break;
                            }

                            // If an object was destroyed after the pulse, Unity's bool conversion
                            // is false and the entry is dropped without a ping.
                            if (pending.gameObject)
                                createPingIndicator(pending);
                            
                            // Every due entry is removed whether or not it produced a ping, so the
                            // loop always moves forward and ends.
                            interactableList.RemoveAt(0);
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Adds an object to the game's own reveal queue so it shows the standard unknown marker.
        /// PendingReveal is a non-public nested type, so it is created with Activator, whose true
        /// argument allows a non-public constructor, and its fields are set by name. The delay here
        /// is measured from the revealer's transform, not from the camera target used for custom
        /// pings.
        /// </summary>
        private void addQuestionMark(ChestRevealer self, Transform revealableTransform)
        {
            Vector3 position = self.transform.position;

            float secondsPerUnit = 1f / self.pulseTravelSpeed;
            float sqrDistance = (revealableTransform.position - position).sqrMagnitude;
            float seconds = Mathf.Sqrt(sqrDistance) * secondsPerUnit;
            object pendingReveal = Activator.CreateInstance(typeof(ChestRevealer).GetNestedType("PendingReveal", BindingFlags.NonPublic), true);

            Reflection.SetFieldValue(pendingReveal, "gameObject", revealableTransform.gameObject);
            Reflection.SetFieldValue(pendingReveal, "time", Run.FixedTimeStamp.now + seconds);
            Reflection.SetFieldValue(pendingReveal, "duration", self.revealDuration);

            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
            // GetValue(null) reads pendingReveals as a static field. Add is then called by
            // reflection because the list's element type is not accessible at compile time.
            object pendingReveals = typeof(ChestRevealer).GetField("pendingReveals", bindingFlags).GetValue(null);
            
            Reflection.InvokeMethod(pendingReveals, "Add", new object[] { pendingReveal });
        }

        /// <summary>
        /// Counts one object into the new-style tally. Names containing "multi" are caught before
        /// GetItemType, so multishop terminals never reach the switch. Kinds with no case, such as
        /// Teleporter, add nothing, and neither does Invalid. Each terminal counts once, and
        /// printChatTreasureInfo later divides by three.
        /// </summary>
        private void addTreasureInfo(ChatTreasureInfo cti, string item)
        {
            if (item.Contains("multi"))
            {
                cti.multishopCount = cti.multishopCount + 1;
            }
            else
            {
                PendingRevealInteractable.ItemType itemType = PendingRevealInteractable.GetItemType(item);
                switch (itemType)
                {
                    case PendingRevealInteractable.ItemType.Barrel:
                        cti.moneyBarrelsCount = cti.moneyBarrelsCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.ItemChest:
                        cti.itemTreasureCount = cti.itemTreasureCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.EquipmentChest:
                        cti.equipmentTreasureCount = cti.equipmentTreasureCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Drone:
                        cti.dronesCount = cti.dronesCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Turret:
                        cti.turretsCount = cti.turretsCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.LunarChest:
                        cti.lunarTreasureCount = cti.lunarTreasureCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Rusty:
                        cti.rustyCount = cti.rustyCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Shrine:
                        cti.shrineCount = cti.shrineCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Duplicator:
                        cti.duplicatorCount = cti.duplicatorCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.NewtAltar:
                        cti.newtAltarCount = cti.newtAltarCount + 1;
                        break;
                    case PendingRevealInteractable.ItemType.Invalid:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the inverse of each kind's Show setting, so true means no custom ping. Multi
        /// shares ShowChests, and Invalid or any kind not listed is always skipped.
        /// </summary>
        private bool skipInstance(PendingRevealInteractable.ItemType item)
        {
            switch (item)
            {
                case PendingRevealInteractable.ItemType.Barrel:
                    return !ShowBarrels.Value;
                case PendingRevealInteractable.ItemType.ItemChest:
                    return !ShowChests.Value;
                case PendingRevealInteractable.ItemType.EquipmentChest:
                    return !ShowEquipment.Value;
                case PendingRevealInteractable.ItemType.Drone:
                    return !ShowDrones.Value;
                case PendingRevealInteractable.ItemType.Turret:
                    return !ShowTurrets.Value;
                case PendingRevealInteractable.ItemType.LunarChest:
                    return !ShowLunarChests.Value;
                case PendingRevealInteractable.ItemType.Multi:
                    return !ShowChests.Value;
                case PendingRevealInteractable.ItemType.Rusty:
                    return !ShowRusty.Value;
                case PendingRevealInteractable.ItemType.Shrine:
                    return !ShowShrines.Value;
                case PendingRevealInteractable.ItemType.Duplicator:
                    return !ShowDuplicator.Value;
                case PendingRevealInteractable.ItemType.NewtAltar:
                    return !ShowNewtAltar.Value;
                case PendingRevealInteractable.ItemType.Teleporter:
                    return !ShowTeleporter.Value;
                case PendingRevealInteractable.ItemType.Invalid:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Builds a local ping marker for one due reveal. It instantiates the PingIndicator prefab,
        /// sets owner, origin and target, then lets RebuildPingOwn choose icon, colour and
        /// lifetime. The object must carry a NetworkIdentity, since both target and origin are read
        /// from it.
        /// </summary>
        private void createPingIndicator(PendingRevealInteractable pending)
        {
            var networkIdentity = pending.gameObject.GetComponent<NetworkIdentity>();
            
            // This PingInfo only supplies origin and target for the indicator below; it is not
            // sent anywhere.
            PingerController.PingInfo pingInfo = new PingerController.PingInfo
            {
                active = true,
                targetNetworkIdentity = networkIdentity,
                origin = networkIdentity.transform.TransformPoint(networkIdentity.transform.position)
            };
            
            GameObject pingIndicatorObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PingIndicator"));
            PingIndicator pingIndicator = pingIndicatorObject.GetComponent<PingIndicator>();
            // The owner is whichever CharacterMaster comes first in readOnlyInstancesList.
            pingIndicator.pingOwner = CharacterMaster.readOnlyInstancesList.First().gameObject;

            // This 1 second is a starting value. For interactable pings RebuildPingOwn replaces it
            // with 10 before copying it into fixedTimer.
            Reflection.SetFieldValue(pingIndicator, "pingDuration", 1f);
            
            pingIndicator.pingOrigin = pingInfo.origin;
            pingIndicator.pingTarget = pingInfo.targetGameObject;
            
            this.RebuildPingOwn(pingIndicator);
        }

        /// <summary>
        /// Sets up an indicator as an interactable ping, repeating the game's private rebuild steps
        /// through reflection. pingType is forced to Interactable, so only that case of the switch
        /// below does work. base here is the plugin component, so defaultPosition and the
        /// IDisplayNameProvider lookup use the plugin's GameObject, not the ping target.
        /// </summary>
        public void RebuildPingOwn(PingIndicator pingIndicator)
        {
            // Without a target, targetTransform is null.
            pingIndicator.positionIndicator.targetTransform = (pingIndicator.pingTarget ? pingIndicator.pingTarget.transform : null);
            
            pingIndicator.positionIndicator.defaultPosition = base.transform.position;
            
            var pingOwner = base.GetComponentInParent<IDisplayNameProvider>();
            
            ModelLocator modelLocator = null;
            
            Reflection.SetFieldValue(pingIndicator, "pingType", PingIndicator.PingType.Interactable);
            
            // Setting enabled off and then on triggers the component's Unity OnDisable and
            // OnEnable callbacks, so whatever it does when enabled runs again for this new ping.
            pingIndicator.pingObjectScaleCurve.enabled = false;
            pingIndicator.pingObjectScaleCurve.enabled = true;
            
            GameObject[] pingGameObjects = pingIndicator.interactablePingGameObjects;

            // All interactable ping visuals start hidden and are switched back on only in the
            // Interactable branch.
            for (int i = 0; i < pingGameObjects.Length; i++)
            {
                pingGameObjects[i].SetActive(false);
            }

            if (pingIndicator.pingTarget)
            {
                modelLocator = pingIndicator.pingTarget.GetComponent<ModelLocator>();
                
                if (pingOwner != null)
                {
                    Reflection.SetFieldValue(pingIndicator, "pingType", PingIndicator.PingType.Interactable);
                }
            }
            
            // The cast lets Unity's null check treat a destroyed provider as absent; with no
            // provider the name is empty.
            string pingOwnerName = (MonoBehaviour)pingOwner ? Util.GetBestBodyName(((MonoBehaviour)pingOwner).gameObject) : "";
            
            // The text label is turned off, so no owner name is shown beside the icon.
            pingIndicator.pingText.enabled = false;

            // pingType was forced to Interactable above, so the Default and Enemy cases are
            // reached only if that assignment changes.
            switch (Reflection.GetFieldValue<PingIndicator.PingType>(pingIndicator, "pingType"))
            {
                case PingIndicator.PingType.Default:

                    break;
                case PingIndicator.PingType.Enemy:

                    break;
                case PingIndicator.PingType.Interactable:
                    // Interactable pings take the prefab's interactable colour and a 10 second
                    // duration; the fixedTimer assignment at the end of the method copies that
                    // duration in.
                    Reflection.SetFieldValue(pingIndicator, "pingColor", pingIndicator.interactablePingColor);
                    Reflection.SetFieldValue(pingIndicator, "pingDuration", 10f);

                    Reflection.SetFieldValue(pingIndicator, "pingTargetPurchaseInteraction", pingIndicator.pingTarget.GetComponent<PurchaseInteraction>());
                    
                    // The item-box sprite and the fixed Color32 are the fallback. Kinds in the
                    // switch below that do not set icon keep this sprite, and kinds it does not
                    // list, such as Multi or Invalid, keep both.
                    Sprite icon = Resources.Load<Sprite>("Textures/MiscIcons/texInventoryIconOutlined");
                    // Only the first interactable ping object's SpriteRenderer is recoloured and
                    // given a new icon, so the prefab's array must have at least one element.
                    SpriteRenderer interactablePingSpriteRenderer = pingIndicator.interactablePingGameObjects[0].GetComponent<SpriteRenderer>();
                    interactablePingSpriteRenderer.color = new Color32(206,6,166,122);
                    
                    var shopTerminalBehaviour = pingIndicator.pingTarget.GetComponent<ShopTerminalBehavior>();

                    // Here the kind comes from the GameObject name alone, whereas the scan
                    // classified the ToString form that also holds the component type. Both forms
                    // must resolve to the same kind for a ping's colour to match the filter that
                    // let it through.
                    var item = pingIndicator.pingTarget.gameObject.name.ToLower();
                    PendingRevealInteractable.ItemType itemType = PendingRevealInteractable.GetItemType(item);
                    
                    switch (itemType)
                    {
                        case PendingRevealInteractable.ItemType.Barrel:
                            interactablePingSpriteRenderer.color = getColorFromHex(BarrelColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.ItemChest:
                            interactablePingSpriteRenderer.color = getColorFromHex(ChestColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.EquipmentChest:
                            interactablePingSpriteRenderer.color = getColorFromHex(EquipmentColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Drone:
                            icon = Resources.Load<Sprite>("Textures/MiscIcons/texDroneIconOutlined");
                            interactablePingSpriteRenderer.color = getColorFromHex(DroneColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Turret:
                            icon = Resources.Load<Sprite>("Textures/MiscIcons/texDroneIconOutlined");
                            interactablePingSpriteRenderer.color = getColorFromHex(TurretColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.LunarChest:
                            interactablePingSpriteRenderer.color = getColorFromHex(LunarChestColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Rusty:
                            interactablePingSpriteRenderer.color = getColorFromHex(RustyColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Shrine:
                            icon = Resources.Load<Sprite>("Textures/MiscIcons/texShrineIconOutlined");
                            interactablePingSpriteRenderer.color = getColorFromHex(ShrineColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Duplicator:
                            interactablePingSpriteRenderer.color = getColorFromHex(DuplicatorColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.NewtAltar:
                            icon = Resources.Load<Sprite>("Textures/MiscIcons/texTeleporterIconOutlined");
                            interactablePingSpriteRenderer.color = getColorFromHex(NewtAltarColor.Value);
                            break;
                        case PendingRevealInteractable.ItemType.Teleporter:
                            icon = Resources.Load<Sprite>("Textures/MiscIcons/texTeleporterIconOutlined");
                            interactablePingSpriteRenderer.color = getColorFromHex(TeleporterColor.Value);
                            break;
                    }
                    
                    //Icon fix
                    Renderer renderer;
                    
                    // These visuals were hidden before the switch; they are shown again only after
                    // the sprite renderer has its colour.
                    for (int i = 0; i < pingGameObjects.Length; i++)
                    {
                        pingGameObjects[i].SetActive(true);
                    }
                    
                    if (modelLocator)
                    {
                        renderer = modelLocator.modelTransform.GetComponentInChildren<Renderer>();
                    }

                    // The sprite is assigned after the switch so that a kind-specific icon
                    // replaces the fallback, while kinds without one keep the item-box sprite.
                    interactablePingSpriteRenderer.sprite = icon;

                    break;
            }

            // fixedTimer is loaded from pingDuration and sets the indicator's lifetime: 10 seconds
            // for interactable pings, or the 1 second from createPingIndicator if the Interactable
            // case did not run.
            Reflection.SetFieldValue(pingIndicator, "fixedTimer", Reflection.GetFieldValue<float>(pingIndicator, "pingDuration"));
        }

        /// <summary>
        /// Spawns only the visual pulse wave at the revealer, scaled by radius times
        /// pulseEffectScale. No reveals happen here, because they were queued during the scan.
        /// </summary>
        public void Pulse(ChestRevealer self, Type[] types)
        {
            Vector3 position = self.transform.position;

            EffectManager.instance.SpawnEffect(self.pulseEffectPrefab, new EffectData
            {
                origin = position,
                scale = self.radius * self.pulseEffectScale
            }, false);
        }

        /// <summary>
        /// Parses a hex colour after adding a missing leading #. Alpha always comes from
        /// IconTransparency and replaces any alpha digits in the string: with an eight-digit
        /// #rrggbbaa value and transparency 122, the result still has alpha about 0.478.
        /// </summary>
        private Color getColorFromHex(string hexColor)
        {
            Color color;
            
            if (!hexColor.StartsWith("#")) hexColor = "#" + hexColor;

            ColorUtility.TryParseHtmlString(hexColor, out color);
            color.a = IconTransparency.Value / 255f;

            return color;
        }

        /// <summary>
        /// The legacy tally puts plain chests, chance shrines and gold chests into the gold count.
        /// Equipment barrels go into both gold and equipment, so the legacy message can say "of
        /// those", while lunar chests and multishop terminals have their own counts. The first
        /// matching branch wins; "goldchest" needs its own test because it contains "chest" without
        /// starting with it. Names matching nothing are ignored.
        /// </summary>
        private void addTreasureInfoLegacy(ChatTreasureInfo cti, string purchaseable)
        {
            if (purchaseable.StartsWith("chest") || purchaseable.Contains("shrinechance") || purchaseable.Contains("goldchest"))
            {
                cti.goldTreasureCount = cti.goldTreasureCount + 1;
            }
            else if (purchaseable.Contains("lunarchest"))
            {
                cti.lunarTreasureCount = cti.lunarTreasureCount + 1;
            }
            else if (purchaseable.Contains("multishop"))
            {
                cti.multishopCount = cti.multishopCount + 1;
            }
            else if (purchaseable.Contains("equipment"))
            {
                cti.goldTreasureCount = cti.goldTreasureCount + 1;
                cti.equipmentTreasureCount = cti.equipmentTreasureCount + 1;
            }
        }

        /// <summary>
        /// Multishop terminals were counted one by one, and integer division by three turns them
        /// into shops: 7 terminals give 2. Legacy mode adds those shops to the gold count, while
        /// the new mode replaces multishopCount with the shop count before formatting.
        /// </summary>
        private void printChatTreasureInfo(ChatTreasureInfo cti)
        {
            if (LegacyMode.Value)
            {
                if (cti.multishopCount != 0) cti.goldTreasureCount = cti.goldTreasureCount + cti.multishopCount / 3;
                Chat.AddMessage(constructTreasuresLeftStringLegacy(cti.goldTreasureCount, cti.equipmentTreasureCount, cti.lunarTreasureCount));
            }
            else
            {
                if (cti.multishopCount != 0) cti.multishopCount = cti.multishopCount / 3;
                Chat.AddMessage(constructTreasuresLeftString(cti));
            }
        }

        /// <summary>
        /// Builds one coloured line for each category that is enabled and non-zero, each ending in
        /// a newline. It then removes the final newline and wraps the text in an outer colour tag;
        /// when no category qualifies, a fixed sentence is used instead.
        /// </summary>
        private string constructTreasuresLeftString(ChatTreasureInfo cti)
        {
            string plural = "";
            string chatString = "";

            if (ScannerPlusOne.ShowBarrelsChat.Value && cti.moneyBarrelsCount != 0)
            {
                plural = cti.moneyBarrelsCount == 1 ? "" : "s";
                chatString += "<color=" + BarrelColor.Value + ">" + cti.moneyBarrelsCount + " money barrel" + plural + "</color> left.\n";
            }

            // Chests and multishops share one line: 3 chests and 1 multishop give "3 chests and 1
            // multishop left."; with no chests, " and " is left out. The outer condition
            // guarantees that one inner branch runs and clears trueLeft, so " left." is always
            // added here.
            if (ScannerPlusOne.ShowChestsChat.Value && (cti.itemTreasureCount != 0 || cti.multishopCount != 0))
            {
                plural = cti.itemTreasureCount == 1 ? "" : "s";
                string pluralMulti = cti.multishopCount == 1 ? "" : "s";
                bool trueLeft = true;

                if (cti.itemTreasureCount != 0)
                {
                    chatString += "<color=" + ChestColor.Value + ">" + cti.itemTreasureCount + " chest" + plural + "</color>";
                    trueLeft = false;
                }
                
                if (cti.multishopCount != 0)
                {
                    string and = cti.itemTreasureCount == 0 ? "" : " and ";
                    chatString += and + "<color=" + ChestColor.Value + ">" + cti.multishopCount + " multishop" + pluralMulti + "</color>";
                    trueLeft = false;
                }

                if (!trueLeft) chatString += " left.\n";
            }

            if (ScannerPlusOne.ShowEquipmentChat.Value && cti.equipmentTreasureCount != 0)
            {
                plural = cti.equipmentTreasureCount == 1 ? "" : "s";
                chatString += "<color=" + EquipmentColor.Value + ">" + cti.equipmentTreasureCount + " equipment barrel" + plural + "</color> left.\n";
            }

            if (ScannerPlusOne.ShowLunarChestsChat.Value && cti.lunarTreasureCount != 0)
            {
                plural = cti.lunarTreasureCount == 1 ? "" : "s";
                chatString += "<color=" + LunarChestColor.Value + ">" + cti.lunarTreasureCount + " lunar chest" + plural + "</color> left.\n";
            }

            if (ScannerPlusOne.ShowShrinesChat.Value && cti.shrineCount != 0)
            {
                plural = cti.shrineCount == 1 ? "" : "s";
                chatString += "<color=" + ShrineColor.Value + ">" + cti.shrineCount + " shrine" + plural + "</color> left.\n";
            }

            // Drones and turrets always appear together once either is non-zero: 2 drones and no
            // turrets give "2 drones and 0 turrets left."
            if (ScannerPlusOne.ShowDronesAndTurretsChat.Value && (cti.dronesCount != 0 || cti.turretsCount != 0))
            {
                plural = cti.dronesCount == 1 ? "" : "s";
                string pluralTurr = cti.turretsCount == 1 ? "" : "s";
                chatString += "<color=" + DroneColor.Value + ">" + cti.dronesCount + " drone" + plural + "</color> and <color=" + TurretColor.Value + ">" + cti.turretsCount + " turret" + pluralTurr + "</color> left.\n";
            }

            if (ScannerPlusOne.ShowDuplicatorChat.Value && cti.duplicatorCount != 0)
            {
                plural = cti.duplicatorCount == 1 ? "" : "s";
                chatString += "<color=" + DuplicatorColor.Value + ">" + cti.duplicatorCount + " duplicator" + plural + "</color> left.\n";
            }

            if (ScannerPlusOne.ShowRustyChat.Value && cti.rustyCount != 0)
            {
                plural = cti.rustyCount == 1 ? "" : "s";
                chatString += "<color=" + RustyColor.Value + ">" + cti.rustyCount + " rusty lockbox" + plural + "</color> left.\n";
            }

            if (ScannerPlusOne.ShowNewtAltarChat.Value && cti.newtAltarCount != 0)
            {
                plural = cti.newtAltarCount == 1 ? "" : "s";
                chatString += "<color=" + NewtAltarColor.Value + ">" + cti.newtAltarCount + " newt altar" + plural + "</color> left.\n";
            }

            // The fallback sentence is used when every category was disabled or zero, so the chat
            // never gets an empty message.
            if (chatString.Length == 0)
            {
                chatString += "There's nothing left you want.";
            }
            else
            {
                // Every non-empty string here ends with a newline, so LastIndexOf finds that
                // trailing one and Substring removes exactly it.
                int lastIndex = chatString.LastIndexOf("\n");
                chatString = chatString.Substring(0, lastIndex);
            }

            chatString = "<color=#8296ae>" + chatString + "</color>";

            return chatString;
        }

        /// <summary>
        /// Fixed legacy message: the gold count (or "No gold treasures"), an optional "(of those N
        /// equipment barrels)", and a lunar line only when lunar chests remain. "s" is added only
        /// for counts above 1. For example, gold 3, equipment 1 and lunar 0 give "3 gold treasures
        /// left (of those 1 equipment barrel)."
        /// </summary>
        private string constructTreasuresLeftStringLegacy(int goldTreasureCount, int equipmentTreasureCount, int lunarTreasureCount)
        {
            string chatString = "<color=#8296ae>";

            if (goldTreasureCount == 0)
            {
                chatString = chatString + "No " + "<color=#827e3d>" + "gold" + "</color> " + "treasures";
            }
            else
            {
                chatString = chatString + "<color=#dbd451>" + goldTreasureCount + " gold" + "</color> " + "treasure";
                if (goldTreasureCount > 1) chatString = chatString + "s";
            }

            chatString = chatString + " left";

            if (equipmentTreasureCount > 0)
            {
                chatString = chatString + " (of those " + "<color=#ff7f00>" + equipmentTreasureCount + " equipment" + "</color>" + " barrel";
                if (equipmentTreasureCount > 1) chatString = chatString + "s";
                chatString = chatString + ")";
            }

            chatString = chatString + ".";

            if (lunarTreasureCount > 0)
            {
                chatString = chatString + "\n" + "<color=#5d60cc>" + lunarTreasureCount + " lunar" + "</color> treasure";
                if (lunarTreasureCount > 1) chatString = chatString + "s";
                chatString = chatString + " left.";
            }

            chatString = chatString + "</color>";

            return chatString;
        }
        /// <summary>
        /// The reveal queue is shared by both hooks. The FixedUpdate hook replaces it at each pulse
        /// and appends to it, and the StaticFixedUpdate hook sorts it and removes entries as they
        /// fall due.
        /// </summary>
        List<PendingRevealInteractable> interactableList = new List<PendingRevealInteractable>();
    }
}
