/*
 * Draws a full-screen runtime inspector with immediate-mode GUI. The left third shows scene root
 * objects as a collapsible tree, and the right two thirds show the object picked there. OnGUI lays
 * out both panes on every GUI event. It recurses through DrawObjFolder, whose DrawObj sets the
 * shared selected field when clicked, and calls DrawComponent for each component of the selection.
 * Expansion state is kept in two dictionaries keyed by instance ID, so it persists across frames:
 * tree nodes start collapsed and component sections start open.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class HierarchyDebugger : SingletonMonoBehaviour<HierarchyDebugger, CreateOnRequest> {
    /// <summary>
    /// Built once, on first use, as a single dark, 80% opaque pixel that is stretched over the
    /// whole screen.
    /// </summary>
    private Texture2D background;
    private List<Transform> sceneRoots = new List<Transform>();
    private Vector2 hierarchyScroll;
    private Vector2 inspectorScroll;
    private Dictionary<int,bool> folders = new Dictionary<int, bool>();
    private Dictionary<int, bool> comFolders = new Dictionary<int, bool>();
    private Transform selected;

    void OnGUI() {
        if (background == null) {
            background = new Texture2D(1, 1);
            background.SetPixel(0, 0, new Color(0.1f, 0.1f, 0.1f, 0.8f));
            background.Apply();
        }
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), background);

        GUILayout.BeginHorizontal();
        GUILayout.BeginArea(new Rect(0, 0, Screen.width / 3, Screen.height));
        GUILayout.BeginVertical();
        // The root list is rebuilt when Refresh is pressed and also on any event where it is
        // empty, so a scene with no roots is rescanned every time.
        if (GUILayout.Button("Refresh") || sceneRoots.Count == 0) {
            sceneRoots.Clear();
            // FindObjectsOfType returns only active objects, so inactive roots are not listed.
            var transforms = FindObjectsOfType<Transform>();
            for (int i = 0; i < transforms.Length; i++) {
                if (transforms[i].parent == null) {
                    sceneRoots.Add(transforms[i]);
                }
            }
        }
        hierarchyScroll = GUILayout.BeginScrollView(hierarchyScroll); {
            for (int i = 0; i < sceneRoots.Count; i++) {
                DrawObjFolder(sceneRoots[i], 0);
            }
        }
        GUILayout.EndScrollView();
        GUILayout.EndVertical();
        GUILayout.EndArea();

        if (selected != null) {
            // Integer division: at a screen width of 1000 this pane starts at x 333 and is 666
            // wide.
            GUILayout.BeginArea(new Rect(Screen.width / 3, 0, Screen.width / 3 * 2, Screen.height));
            GUILayout.BeginVertical();
            GUILayout.Space(30f);
            GUILayout.Label("PROPERTIES");
            GUILayout.BeginHorizontal(); {
                bool active = selected.gameObject.activeSelf;
                bool result = GUILayout.Toggle(active, selected.name);
                // SetActive is called only on a real change, because OnGUI runs for several events
                // each frame.
                if (result != active) selected.gameObject.SetActive(result);
            }
            GUILayout.EndHorizontal();
            GUILayout.Label("Layer: " + selected.gameObject.layer);
            inspectorScroll = GUILayout.BeginScrollView(inspectorScroll);
            var comps = selected.gameObject.GetComponents<Component>();
            for (int i = 0; i < comps.Length; i++) {
                DrawComponent(comps[i]);
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
        GUILayout.EndHorizontal();
    }

    private void DrawComponent(Component c) {
        GUILayout.Space(1f);
        if (!comFolders.ContainsKey(c.GetInstanceID())) {
            comFolders[c.GetInstanceID()] = true;
        }
        GUILayout.BeginHorizontal();
        bool open = comFolders[c.GetInstanceID()];
        if (GUILayout.Button(open ? "-" : "+", GUILayout.Width(20f))) {
            open = !open;
            comFolders[c.GetInstanceID()] = open;
        }
        // Only MonoBehaviours get an enabled toggle; other components, such as Transform, show
        // just their type name.
        var maybeBehaviour = c as MonoBehaviour;
        if (maybeBehaviour != null) {
            bool enab = maybeBehaviour.enabled;
            bool newEnab = GUILayout.Toggle(enab, string.Empty, GUILayout.Width(20f));
            if (newEnab != enab) {
                maybeBehaviour.enabled = newEnab;
            }
        }
        GUILayout.Label(c.GetType().Name);
        GUILayout.EndHorizontal();
        if (open) {
            // Lists only public instance fields, not properties, each shown by its ToString.
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                GUILayout.BeginHorizontal();
                GUILayout.Space(20f);
                GUILayout.Label(f.Name, GUILayout.Width(Screen.width / 6));
                var v = f.GetValue(c);
                GUILayout.Label(v == null ? "null" : v.ToString());
                GUILayout.EndHorizontal();
            }
        }
    }

    private void DrawObjFolder(Transform root, int indent) {
        if (!folders.ContainsKey(root.GetInstanceID())) {
            folders[root.GetInstanceID()] = false;
        }
        GUILayout.BeginHorizontal();
        // Each depth level indents by 20 pixels, so a grandchild of a root sits 40 pixels in.
        GUILayout.Space(indent * 20);
        bool open = folders[root.GetInstanceID()];
        if (root.childCount == 0) {
            // Leaves get a 20-pixel spacer where the fold button would be, so their names line up
            // with their siblings.
            GUILayout.Space(20f);
            DrawObj(root);
            GUILayout.EndHorizontal();
        } else {
            if (GUILayout.Button(open ? "-" : "+", GUILayout.Width(20f))) {
                open = !open;
                folders[root.GetInstanceID()] = open;
            }
            DrawObj(root);
            if (open) {
                // The row is closed before recursing so that each child starts its own horizontal
                // row.
                GUILayout.EndHorizontal();
                for (int i = 0; i < root.childCount; i++) {
                    DrawObjFolder(root.GetChild(i), indent + 1);
                }
            } else {
                GUILayout.EndHorizontal();
            }
        }
        
    }
    
    private void DrawObj(Transform t) {
        var origColor = GUI.color;
        // Objects that are inactive in the hierarchy, including those under an inactive parent,
        // are drawn gray.
        GUI.color = t.gameObject.activeInHierarchy ? Color.white : Color.gray;
        if (GUILayout.Button(t.gameObject.name)) {
            selected = t;
        }
        // Restoring the colour keeps the tint from reaching later controls.
        GUI.color = origColor;
    }
}
