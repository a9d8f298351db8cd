// Stand-in for Risk of Rain 2's own code (RoR2, RoR2.UI): a plain version of the game types that
// the plug-in calls, with the game's own scanner pulse and question-mark reveal. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class Run
    {
        public struct FixedTimeStamp : IComparable<FixedTimeStamp>
        {
            private readonly float t;

            private FixedTimeStamp(float t)
            {
                this.t = t;
            }

            public static FixedTimeStamp now
            {
                get { return new FixedTimeStamp(Time.fixedTime); }
            }

            public bool hasPassed
            {
                get { return Time.fixedTime >= t; }
            }

            public static FixedTimeStamp operator +(FixedTimeStamp stamp, float seconds)
            {
                return new FixedTimeStamp(stamp.t + seconds);
            }

            public int CompareTo(FixedTimeStamp other)
            {
                return t.CompareTo(other.t);
            }
        }
    }

    public interface IInteractable
    {
        bool ShouldShowOnScanner();
    }

    public interface IDisplayNameProvider
    {
    }

    // Live instances by their exact type.
    public static class InstanceTracker
    {
        internal static readonly Dictionary<Type, List<MonoBehaviour>> instances = new Dictionary<Type, List<MonoBehaviour>>();

        public static void Add(MonoBehaviour instance)
        {
            if (!instances.ContainsKey(instance.GetType()))
            {
                instances[instance.GetType()] = new List<MonoBehaviour>();
            }

            instances[instance.GetType()].Add(instance);
        }

        /// <summary>
        /// Instances are only ever added here, never removed; destroyed ones are skipped by Unity's
        /// destroyed-object test in the Where.
        /// </summary>
        public static IEnumerable<MonoBehaviour> FindInstancesEnumerable(Type type)
        {
            return instances.ContainsKey(type) ? instances[type].Where(i => (bool)i) : Enumerable.Empty<MonoBehaviour>();
        }
    }

    public class PurchaseInteraction : MonoBehaviour, IInteractable
    {
        public bool available = true;

        private void Awake()
        {
            InstanceTracker.Add(this);
        }

        public bool ShouldShowOnScanner()
        {
            return available;
        }
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterBody : MonoBehaviour
    {
        public Vector3 footPosition
        {
            get { return transform.position; }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public static readonly List<CharacterMaster> readOnlyInstancesList = new List<CharacterMaster>();

        private void Awake()
        {
            readOnlyInstancesList.Add(this);
        }
    }

    public class CameraRigController : MonoBehaviour
    {
        public static readonly List<CameraRigController> readOnlyInstancesList = new List<CameraRigController>();

        public CharacterBody targetBody;

        private void Awake()
        {
            readOnlyInstancesList.Add(this);
        }
    }

    public static class Util
    {
        public static string GetBestBodyName(GameObject bodyObject)
        {
            return bodyObject.name;
        }
    }

    public class PingerController
    {
        public struct PingInfo
        {
            public bool active;
            public NetworkIdentity targetNetworkIdentity;
            public Vector3 origin;

            public GameObject targetGameObject
            {
                get { return targetNetworkIdentity ? targetNetworkIdentity.gameObject : null; }
            }
        }
    }

    public class PositionIndicator : MonoBehaviour
    {
        public Transform targetTransform;
        public Vector3 defaultPosition;
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale;
    }

    // Prints each effect it is asked to spawn.
    public class EffectManager
    {
        public static readonly EffectManager instance = new EffectManager();

        /// <summary>
        /// This stub only prints and ignores transmit; the game's EffectManager spawns the effect
        /// prefab into the scene.
        /// </summary>
        public void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            Console.WriteLine("Effect: " + effectPrefab.name + " at " + effectData.origin + ", scale " + effectData.scale);
        }
    }

    // Keeps the messages in order and prints each.
    public static class Chat
    {
        public static readonly List<string> messages = new List<string>();

        public static void AddMessage(string message)
        {
            messages.Add(message);
            Console.WriteLine("Chat: " + message);
        }
    }

    // The Radar Scanner's pulse. The game's own scan turns each interactable within the radius into
    // a question mark once the pulse reaches it; FixedUpdate and StaticFixedUpdate run through
    // their hooks (On.RoR2.ChestRevealer), the game's own code innermost.
    public class ChestRevealer : MonoBehaviour
    {
        public float radius;
        public float pulseInterval;
        public float pulseTravelSpeed;
        public float revealDuration;
        public GameObject pulseEffectPrefab;
        public float pulseEffectScale;

        private Run.FixedTimeStamp nextPulse;

        private class PendingReveal
        {
            public GameObject gameObject;
            public Run.FixedTimeStamp time;
            public float duration;
        }

        private static List<PendingReveal> pendingReveals = new List<PendingReveal>();

        // The objects shown as question marks, in the order they were revealed.
        public static readonly List<GameObject> questionMarks = new List<GameObject>();

        public void Pulse()
        {
            Vector3 origin = transform.position;

            foreach (MonoBehaviour interactable in InstanceTracker.FindInstancesEnumerable(typeof(PurchaseInteraction)))
            {
                float distance = Mathf.Sqrt((interactable.transform.position - origin).sqrMagnitude);

                if (((IInteractable)interactable).ShouldShowOnScanner() && distance <= radius)
                {
                    pendingReveals.Add(new PendingReveal { gameObject = interactable.gameObject, time = Run.FixedTimeStamp.now + distance / pulseTravelSpeed, duration = revealDuration });
                }
            }

            EffectManager.instance.SpawnEffect(pulseEffectPrefab, new EffectData { origin = origin, scale = radius * pulseEffectScale }, false);
        }

        public void FixedUpdate()
        {
            On.RoR2.ChestRevealer.chain(self => self.originalFixedUpdate())(this);
        }

        public static void StaticFixedUpdate()
        {
            On.RoR2.ChestRevealer.chain(originalStaticFixedUpdate)();
        }

        internal static void reset()
        {
            pendingReveals.Clear();
            questionMarks.Clear();
        }

        private void originalFixedUpdate()
        {
            if (nextPulse.hasPassed)
            {
                Pulse();
                nextPulse = Run.FixedTimeStamp.now + pulseInterval;
            }
        }

        private static void originalStaticFixedUpdate()
        {
            foreach (PendingReveal reveal in pendingReveals.Where(r => r.time.hasPassed).ToList())
            {
                questionMarks.Add(reveal.gameObject);
                pendingReveals.Remove(reveal);
            }
        }
    }
}

namespace RoR2.UI
{
    // Each ping indicator builds its own parts when added, and is listed while it lives.
    public class PingIndicator : MonoBehaviour
    {
        public enum PingType
        {
            Default,
            Enemy,
            Interactable
        }

        public static readonly List<PingIndicator> instancesList = new List<PingIndicator>();

        public GameObject pingOwner;
        public Vector3 pingOrigin;
        public GameObject pingTarget;
        public PositionIndicator positionIndicator;
        public Behaviour pingObjectScaleCurve;
        public Behaviour pingText;
        public GameObject[] interactablePingGameObjects;
        public Color interactablePingColor = new Color(1f, 0.8f, 0.2f, 1f);

        private PingType pingType;
        private Color pingColor;
        private float pingDuration;
        private PurchaseInteraction pingTargetPurchaseInteraction;
        private float fixedTimer;

        private void Awake()
        {
            positionIndicator = new GameObject("PositionIndicator").AddComponent<PositionIndicator>();
            pingObjectScaleCurve = new GameObject("PingObjectScaleCurve").AddComponent<Behaviour>();
            pingText = new GameObject("PingText").AddComponent<Behaviour>();
            interactablePingGameObjects = new[] { new GameObject("InteractablePingSprite") };
            interactablePingGameObjects[0].AddComponent<SpriteRenderer>();
            instancesList.Add(this);
        }
    }
}
