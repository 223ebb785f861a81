using UnityEngine;

/// <summary>
/// Shows the related-games popup after a finished game.
/// </summary>
public class Promo : MonoBehaviour
{
    public static Promo Instance;

    void Awake()
    {
        Instance = this;
    }

    public void AfterGameFinished()
    {
        Game.Instance.RelatedGames1.SetActive(true);
    }
}
