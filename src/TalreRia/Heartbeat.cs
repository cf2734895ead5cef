/*
 * Sends a presence heartbeat POST to a fixed URL in a loop until stopped. The URL is built once
 * from the server, ids and interval; Start sets the shared running flag and launches the loop as a
 * coroutine on the owner. After each request the loop logs an error, or on success asks the
 * Notification singleton to check for recovery, then waits the interval before going round again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace TalreRia {
    public class Heartbeat {
        private MonoBehaviour owner;
        private string server;
        private float secondsInterval;
        private bool keepRunning;
        private int generation = 0;
        private long cid = 0;
        private string pid = "NOTSET";
        private string endpoint;
        private const string acceptHeader = "application/json";

        public Heartbeat(MonoBehaviour owner, string server, long cid, string pid, long gt, float secondsInterval) {
            this.owner = owner;
            this.server = server;
            this.cid = cid;
            this.pid = pid;
            this.secondsInterval = secondsInterval;
            // The interval is part of the URL too: with interval 30 the URL ends in "/30" after
            // the gt segment.
            this.endpoint = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}", this.server, "presence/heartbeat/", this.cid, "/", this.pid, "/", gt, "/", this.secondsInterval);
        }

        public void Start() {
            this.keepRunning = true;
            this.generation++;
            // Each Start call launches its own loop; an older loop exits at its next check, and
            // all loops share keepRunning, so one Stop ends every one of them.
            owner.StartCoroutine(SendHeartbeat());
        }

        public void Stop() {
            // Only clears the flag: a request or wait already in progress finishes, and the loop
            // exits at its next check without sending again.
            this.keepRunning = false;
        }

        private IEnumerator SendHeartbeat() {
            int myGeneration = this.generation;
            while (this.keepRunning && myGeneration == this.generation) {
                WWWForm form = new WWWForm();
                form.AddField("x", "y"); // Kludge to force POST since AddField is the only way to do this?!?

                // Headers
                Dictionary<string, string> headers = form.headers;
                                
                WWW request = new WWW(this.endpoint, form.data, headers);
                
                yield return request;
                
                if (!string.IsNullOrEmpty(request.error)) {
                    Debug.LogError("ERROR sending Heartbeat: " + request.error);
                } else {
                    // Themis covers notifications if we are not connected, so this is just to help reconnect
                    // immediately when possible
                    SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.CheckForRecovery();
                }

                // The wait follows every attempt, failed or not, so errors do not make retries
                // come sooner.
                yield return new WaitForSeconds(this.secondsInterval);
            }
        }
    }
}
