/*
 * Turns on spark effect objects and plays sound sources through public methods; each method uses
 * only its own Inspector-assigned fields and keeps no state.
 */
using System;
using UnityEngine;

[Serializable]
public class epic_particles : UnityEngine.MonoBehaviour
{
    public virtual void Start()
    {
    }

    public virtual void play_land_sparks()
    {
        sparkles_land.SetActive(true);
    }

    public virtual void play_explode_sparks()
    {
        // Unlike the landing sparks, breaking plays a sound alongside the effect.
        sparkles_break.SetActive(true);
        sparkles_break_sfx.Play();
    }

    public virtual void play_shatter_sfx()
    {
        shatter_sfx.Play();
    }

    public virtual void play_shatter_start_sfx()
    {
        shatter_start_sfx.Play();
    }

    public virtual void Main()
    {
    }

    public GameObject sparkles_land;

    public GameObject sparkles_break;

    public AudioSource sparkles_break_sfx;

    public AudioSource shatter_sfx;

    public AudioSource shatter_start_sfx;
}
