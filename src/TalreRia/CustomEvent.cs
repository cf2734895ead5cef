/*
 * Builds and posts custom analytics events to a report route on a configured server. SetServer
 * stores the server and three ids in static fields shared by every event, and the constructor
 * bakes them into the URL, so SetServer must run before events are created. The chainable methods
 * append query parameters to that URL, and Send posts it from a coroutine on the owning
 * MonoBehaviour without reading the reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace TalreRia {
    public class CustomEvent {
        private MonoBehaviour owner;
        private string endpoint;
        private const string acceptHeader = "application/json";

        public static void SetServer(string svr, long cid, string pid, long gt) {
            server = svr;
            CustomEvent.cid = cid;
            CustomEvent.pid = pid;
            CustomEvent.gt = gt;
        }

        public CustomEvent(MonoBehaviour owner, string e) {
            this.owner = owner;
            // With server "S/", cid 7, pid "p1", gt 3 and e "win" this gives
            // "S/report/custom/7/p1/3?e=win"; the event name and parameter values are URL-encoded.
            this.endpoint = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}", server, "report/custom/", cid, "/", pid, "/", gt, "?e=", WWW.EscapeURL(e));
        }

        public CustomEvent Value(string v) {
            // Each builder call appends, so calling one twice sends that parameter twice.
            this.endpoint = this.endpoint + "&v=" + WWW.EscapeURL(v);
            return this;
        }

        public CustomEvent Value(int v) {
            // The integer goes out twice, as v and vi: 5 appends "&v=5&vi=5".
            this.endpoint = this.endpoint + "&v=" + v + "&vi=" + v;
            return this;
        }

        public CustomEvent Category(string c) {
            this.endpoint = this.endpoint + "&c=" + WWW.EscapeURL(c);
            return this;
        }

        public CustomEvent Subcategory(string sc) {
            this.endpoint = this.endpoint + "&sc=" + WWW.EscapeURL(sc);
            return this;
        }

        public CustomEvent Gameplace(string gp) {
            this.endpoint = this.endpoint + "&gp=" + WWW.EscapeURL(gp);
            return this;
        }

        public void Send() {
            owner.StartCoroutine(SendCustomEvent());
        }


        private static string server = string.Empty;
        /// <summary>
        /// These defaults are what an event's URL holds if SetServer has not run.
        /// </summary>
        private static string pid = "NOTSET";
        private static long cid = 0;
        private static long gt = 0;

        private IEnumerator SendCustomEvent() {

            WWWForm form = new WWWForm();
            form.AddField("x", "y"); // Kludge to force POST since AddField is the only way to do this?!?

            // Headers
            Dictionary<string, string> headers = form.headers;

            using (WWW request = new WWW(this.endpoint, form.data, headers)) {

                // Waits for the request to finish; its result and error are never checked.
                yield return request;
            }
        }
    }
}
