/*
 * Plays "In" whenever the object is enabled. DisableObject plays "Out", and a coroutine
 * deactivates the object after a fixed wait in scaled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowAnimation : MonoBehaviour
{
    /// <summary>
    /// Fetched on the first enable and reused afterwards.
    /// </summary>
    Animator anim;

    void Update() { }

    public void OnEnable()
    {
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }

        anim.enabled = true;
        anim.Play("In");
    }

    public void DisableObject()
    {
        anim.enabled = true;

        anim.Play("Out");
        StartCoroutine(DisableObjectAsync());
    }

    IEnumerator DisableObjectAsync()
    {
        yield return new WaitForSeconds(0.166666667f);
        gameObject.SetActive(false);
    }

    public void Escape()
    {
    }
}
