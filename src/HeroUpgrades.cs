/*
 * Describes one purchasable upgrade tier: value is added to a hero stat once bought, and price and
 * currency set its cost. The serialized private flag is exposed through Bought.
 */
using System;
using UnityEngine;

[Serializable]
public class HeroUpgrades  {

    public int value;
    [SerializeField]
    private Sprite sprite;
    [SerializeField]
    private bool isBought;

    public int price;
    public Currency currency;
    public string description;

    public Sprite Sprite
    {
        get
        {
            return sprite;
        }
    }

    public bool Bought
    {
        get
        {
            return isBought;
        }

        set
        {
            isBought = value;
        }
    }
}
