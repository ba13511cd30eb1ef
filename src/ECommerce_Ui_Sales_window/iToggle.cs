/*
 * Mirrors a Toggle's on state into the "On" bool of an Animator on the same object whenever the
 * toggle is enabled, started or changed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class iToggle : MonoBehaviour {
   
    Toggle toggle;
    bool on;

    void OnEnable() {
        // OnEnable runs before Start on first enable, so the toggle is still null then and this
        // call does nothing.
        OnValueChanged(on);
    }

    // Use this for initialization
    void Start () {
        UnityAction<bool> action = new UnityAction<bool>(OnValueChanged);
        if (toggle == null) toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(action);
        OnValueChanged(true);
    }

    public void OnValueChanged(bool a) {
        // The argument is ignored; the toggle's own isOn is read.
        if (GetComponent<Animator>() != null && toggle != null) GetComponent<Animator>().SetBool("On", toggle.isOn);
    }
}
