using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace ScannerPlusOne.Example
{
    // The host's part, for the start and the tests: what BepInEx and the game do around the plug-in.
    public static class Stage
    {
        // BepInEx adds the plug-in to a GameObject, which runs its Awake.
        public static ScannerPlusOne LoadPlugin()
        {
            return new GameObject("BepInEx_Manager").AddComponent<ScannerPlusOne>();
        }

        // The player, one interactable a line ("Name x y z"), and the Radar Scanner's pulse on the player.
        public static ChestRevealer Build(IEnumerable<string> lines)
        {
            new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            CharacterBody body = new GameObject("PlayerBody").AddComponent<CharacterBody>();
            new GameObject("CameraRig").AddComponent<CameraRigController>().targetBody = body;

            foreach (string line in lines.Where(l => l.Trim().Length > 0))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                float[] xyz = parts.Skip(1).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                GameObject interactable = new GameObject(parts[0]);
                interactable.transform.position = new Vector3(xyz[0], xyz[1], xyz[2]);
                interactable.AddComponent<NetworkIdentity>();
                interactable.AddComponent<PurchaseInteraction>();
            }

            ChestRevealer revealer = body.gameObject.AddComponent<ChestRevealer>();
            revealer.radius = 500f;
            revealer.pulseInterval = 10f;
            revealer.pulseTravelSpeed = 120f;
            revealer.revealDuration = 10f;
            revealer.pulseEffectPrefab = new GameObject("RadarScannerPulse");
            revealer.pulseEffectScale = 1f;
            return revealer;
        }

        // Steps the fixed-time clock and the fixed updates for one pulse interval: one pulse, which
        // reaches everything within pulseInterval * pulseTravelSpeed.
        public static void Scan(ChestRevealer revealer)
        {
            for (float end = Time.fixedTime + revealer.pulseInterval; Time.fixedTime < end; Time.fixedTime += Time.fixedDeltaTime)
            {
                revealer.FixedUpdate();
                ChestRevealer.StaticFixedUpdate();
            }
        }

        // A ping indicator as "target icon #RRGGBBAA".
        public static string Describe(PingIndicator ping)
        {
            SpriteRenderer renderer = ping.interactablePingGameObjects[0].GetComponent<SpriteRenderer>();
            Color c = renderer.color;
            string rgba = string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")));
            return ping.pingTarget.name + " " + renderer.sprite.name + " #" + rgba;
        }
    }
}
