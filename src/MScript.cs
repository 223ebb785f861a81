/*
 * Gives a clickable object a help child: a click starts the explosion demo once it has been
 * watched, otherwise shows help and disables the collider, so clicks stop until EnableMCollider
 * runs.
 */
using UnityEngine;

public class MScript : MonoBehaviour
{
    public void EnableMCollider()
    {
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }

    public void DisableMCollider()
    {
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
    }

    public void DisableHelp()
    {
        gameObject.transform.GetChild(0).gameObject.SetActive(false);
    }

    public void ShowHelp()
    {
        gameObject.transform.GetChild(0).gameObject.SetActive(true);
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
    }

    void OnMouseUpAsButton()
    {
        if (Preferences.HasExplosionWatched())
        {
            Game.Instance.ShowExplosionDemo();
        }
        else
        {
            ShowHelp();
        }
    }
}
