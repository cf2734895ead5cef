/*
 * Joins two independent events, the end of the client intro and the server's start response, and
 * runs the stored continuation when both have arrived, in either order. The UI stays locked only
 * while the intro has finished and the response has not.
 */
using System.Linq;
using static JsonSerializable;
using UnityEngine;
using TelveVia;

using System;

internal sealed class PendingQuestStart {
    readonly Action         _next;
    bool                    _clientReady;
    bool                    _serverReady;
    bool                    _failed;

    public PendingQuestStart(Action next) {
        _next = next;
    }

    public void OnClientReady() {
        _clientReady = true;
        if (_serverReady) {
            _next();
        } else if (!_failed) {
            // Block UI while we're waiting so the player cannot cancel out from beneath the intro
            UIMgr.Instance.IsUILocked = true;
        }
    }

    public void OnStartSuccess(NetMsg.Response response) {
        _serverReady = true;
        if (_clientReady) {
            UIMgr.Instance.IsUILocked = false;
            _next();
        }
    }

    public void OnStartError(NetMsg.Response response) {
        // Set first so that a later OnClientReady no longer locks the UI after a failed start.
        _failed = true;
        ErrorPanel.DoStandardErrorUnlockUI(response);
    }
}
