/*
 * Keeps a stack of rendering modes whose top decides what is drawn and which camera
 * RaycastClickable uses. Push hides the current top and shows the new mode. Pop hides the top and
 * shows the mode beneath it. The stack starts with World, and Pop will not remove the last entry.
 * Hide and Show skip any scene object that is absent, and Whatever has no hide or show behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelveVia;

public static class RenderingStack {
    public enum Mode {
        World,
        Map,
        Whatever
    }
    static Stack<Mode> _stack = new Stack<Mode>(new Mode[] { Mode.World });

    public static void Push(Mode mode) {
        // Pushing the mode already on top is ignored with a warning, so the same mode is never
        // stacked twice in a row.
        if(mode == _stack.Peek()) {
            Debug.LogWarningFormat("RenderingStack: pushing {0} when already at {0}", mode);
            return;
        }
        Hide(_stack.Peek());
        _stack.Push(mode);
        Show(mode);
    }

    public static void Pop(Mode modeToPop) {
        // Callers must name the mode they expect on top; on a mismatch the stack is left
        // unchanged.
        if(modeToPop != _stack.Peek()) {
            Debug.LogErrorFormat("RenderingStack: trying to pop {0} when at {1}", modeToPop, _stack.Peek());
            return;
        }
        if(_stack.Count == 1) {
            Debug.LogError("RenderingStack: cannot pop last mode");
            return;
        }
        Hide(_stack.Pop());
        Show(_stack.Peek());
    }

    /// <summary>
    /// Only rebuilds the stack and calls neither Hide nor Show, so whatever is currently visible
    /// stays that way until the next Push or Pop.
    /// </summary>
    public static void Reset() {
        _stack.Clear();
        _stack.Push(Mode.World);
    }

    static void Hide(Mode mode) {
        switch(mode) {
            case Mode.World:
                if(SpaceWorld.exists)
                    SpaceWorld.instance.rendering = false;
                break;
            case Mode.Map:
                if(SectorMapPanel.instance != null) {
                    SectorMapPanel.instance.ToggleChildren(false);
                    SectorMapPanel.instance.cam.enabled = false;
                }
                break;
        }
    }

    static void Show(Mode mode) {
        switch(mode) {
            case Mode.World:
                if(SpaceWorld.exists) {
                    SpaceWorld.instance.rendering = true;
                }
                if(SpaceCamera.exists) {
                    RaycastClickable.raycastCamera = SpaceCamera.instance.cam;
                }
                break;
            case Mode.Map:
                if(SectorMapPanel.instance != null) {
                    SectorMapPanel.instance.cam.enabled = true;
                    // While the map is shown, raycasts use the map camera; showing World points
                    // them back at the space camera.
                    RaycastClickable.raycastCamera = SectorMapPanel.instance.cam;
                    SectorMapPanel.instance.ToggleChildren(true);
                }
                break;
        }
    }
}
