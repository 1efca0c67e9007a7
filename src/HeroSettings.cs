/*
 * Holds each hero's configuration and progress: base stats, price, stamina with a timed refill,
 * and four ordered upgrade lists. Purchases check and deduct coins or meats from
 * GameSettings.Instance.saveData.player and update the header display. They play a success or "no
 * money" sound and, on success, call GameSettings.SaveAll. Upgrade tiers are bought strictly in
 * list order through GetFirstUnUpgradedIndex. The GetUpgrade...Value methods derive effective
 * stats by adding the value of every bought tier to a base. GetUpgradeMaxStaminaValue is the
 * stamina cap throughout, so buying stamina tiers raises it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class HeroSettings {

    public int health;
    public int attack = 1;
    public int stars;
    public bool isBought;
    public Currency currency;
    public int price;

    public int damage;
    public int stamina;
    /// <summary>
    /// Base cap before stamina upgrades; the effective cap is GetUpgradeMaxStaminaValue.
    /// </summary>
    public int maxStamina;
    /// <summary>
    /// Refill interval in minutes, as used by AddMinutes in UseStamina and by the ×60×1000
    /// conversion in NextStaminaPercentage.
    /// </summary>
    public int STAMINA_REFILL_TIME;
    /// <summary>
    /// UTC moment when the current refill countdown ends.
    /// </summary>
    public System.DateTime staminaRefillTime;

    public string name;
    public Sprite image;
    public Sprite imageEnemy;

    public float imageEnemyScale = 1f;
    public string attackName;
    public string attackDescription;
    public string attackUpgradeDescription;
    public Sprite attackUpgradeSprite;
    public Sprite attackUpgradeIcon;

    public HeroPreferences.ModelType modelType;
    public CharacterPowerUps.Type specialType;

    /// <summary>
    /// Ordered tiers: a tier can be bought only after all earlier ones. Upgrade's type 0 to 3
    /// selects health, stamina, attack or damage.
    /// </summary>
    public List<HeroUpgrades> upgradesHealth;
    public List<HeroUpgrades> upgradesStamina;
    public List<HeroUpgrades> upgradesAttack;
    public List<HeroUpgrades> upgradesDamage;

    /// <summary>
    /// Buys the next tier of one upgrade list, paying in that tier's own currency. Nothing is
    /// bought if the hero isn't owned, every tier is already bought, the tier's currency is neither
    /// coins nor meats, the balance is short, or type is outside 0 to 3. In each of those cases the
    /// NoMoney sound plays and nothing is saved.
    /// </summary>
    public void Upgrade(int type) {
        bool upgraded = false;
        switch (type) {
            case 0: //health
                if(isBought) {
                    int firstIndex = GetFirstUnUpgradedIndex(upgradesHealth);
                    // firstIndex equals Count when every tier is bought, which skips the purchase.
                    if(firstIndex < upgradesHealth.Count) {
                        if(upgradesHealth[firstIndex].currency == Currency.coins) {
                            // The balance must be at least the price, so it cannot go negative;
                            // for example, price 500 with 500 coins succeeds and leaves 0.
                            if(upgradesHealth[firstIndex].price <= GameSettings.Instance.saveData.player.coins) {
                                Analytics.Instance.LogUpgradeEvent(name, "health-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesHealth[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.coins -= upgradesHealth[firstIndex].price;
                                UiHeader.Instance.UpdateCoins(true);
                            }
                        } else if(upgradesHealth[firstIndex].currency == Currency.meats) {
                            if(upgradesHealth[firstIndex].price <= GameSettings.Instance.saveData.player.meats) {
                                Analytics.Instance.LogUpgradeEvent(name, "health-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesHealth[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.meats -= upgradesHealth[firstIndex].price;
                                UiHeader.Instance.UpdateMeats(true);
                            }
                        }
                    }
                }
                break;
            case 1: //stamina
                if(isBought) {
                    int firstIndex = GetFirstUnUpgradedIndex(upgradesStamina);
                    if(firstIndex < upgradesStamina.Count) {
                        if(upgradesStamina[firstIndex].currency == Currency.coins) {
                            if(upgradesStamina[firstIndex].price <= GameSettings.Instance.saveData.player.coins) {
                                Analytics.Instance.LogUpgradeEvent(name, "stamina-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesStamina[firstIndex].Bought = true;
                                // Bought is set first, so the cap already includes the new tier.
                                // With maxStamina 5 and this tier worth 2, the cap becomes 7.
                                // Stamina 5 becomes 7, and stamina 6 becomes 8, which is clipped
                                // to 7.
                                if(stamina < GetUpgradeMaxStaminaValue()) {
                                    stamina += upgradesStamina[firstIndex].value;
                                    stamina = Mathf.Min(stamina, GetUpgradeMaxStaminaValue());
                                }
                                GameSettings.Instance.saveData.player.coins -= upgradesStamina[firstIndex].price;
                                UiHeader.Instance.UpdateCoins(true);
                            }
                        } else if(upgradesStamina[firstIndex].currency == Currency.meats) {
                            if(upgradesStamina[firstIndex].price <= GameSettings.Instance.saveData.player.meats) {
                                Analytics.Instance.LogUpgradeEvent(name, "stamina-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesStamina[firstIndex].Bought = true;
                                if(stamina < GetUpgradeMaxStaminaValue()) {
                                    stamina += upgradesStamina[firstIndex].value;
                                    stamina = Mathf.Min(stamina, GetUpgradeMaxStaminaValue());
                                }
                                GameSettings.Instance.saveData.player.meats -= upgradesStamina[firstIndex].price;
                                UiHeader.Instance.UpdateMeats(true);
                            }
                        }
                    }
                }
                break;
            case 2: //attack
                if(isBought) {
                    int firstIndex = GetFirstUnUpgradedIndex(upgradesAttack);
                    if(firstIndex < upgradesAttack.Count) {
                        if(upgradesAttack[firstIndex].currency == Currency.coins) {
                            if(upgradesAttack[firstIndex].price <= GameSettings.Instance.saveData.player.coins) {
                                Analytics.Instance.LogUpgradeEvent(name, "attack-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesAttack[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.coins -= upgradesAttack[firstIndex].price;
                                UiHeader.Instance.UpdateCoins(true);
                            }
                        } else if(upgradesAttack[firstIndex].currency == Currency.meats) {
                            if(upgradesAttack[firstIndex].price <= GameSettings.Instance.saveData.player.meats) {
                                Analytics.Instance.LogUpgradeEvent(name, "attack-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesAttack[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.meats -= upgradesAttack[firstIndex].price;
                                UiHeader.Instance.UpdateMeats(true);
                            }
                        }
                    }
                }
                break;
            case 3: //damage
                if(isBought) {
                    int firstIndex = GetFirstUnUpgradedIndex(upgradesDamage);
                    if(firstIndex < upgradesDamage.Count) {
                        if(upgradesDamage[firstIndex].currency == Currency.coins) {
                            if(upgradesDamage[firstIndex].price <= GameSettings.Instance.saveData.player.coins) {
                                Analytics.Instance.LogUpgradeEvent(name, "damage-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesDamage[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.coins -= upgradesDamage[firstIndex].price;
                                UiHeader.Instance.UpdateCoins(true);
                            }
                        } else if(upgradesDamage[firstIndex].currency == Currency.meats) {
                            if(upgradesDamage[firstIndex].price <= GameSettings.Instance.saveData.player.meats) {
                                Analytics.Instance.LogUpgradeEvent(name, "damage-" + firstIndex);
                                GameSettings.Instance.saveData.stats.upgradesBought++;
                                upgraded = true;
                                upgradesDamage[firstIndex].Bought = true;
                                GameSettings.Instance.saveData.player.meats -= upgradesDamage[firstIndex].price;
                                UiHeader.Instance.UpdateMeats(true);
                            }
                        }
                    }
                }
                break;
        }

        // The save runs once here for any successful branch.
        if(upgraded) {
            AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
            GameSettings.Instance.SaveAll();
        } else {
            AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
        }
    }

    /// <summary>
    /// Returns the index of the first tier not bought, or list.Count when all are bought or the
    /// list is empty; for example, bought flags [true, false, true] give 1.
    /// </summary>
    public int GetFirstUnUpgradedIndex(List<HeroUpgrades> list) {
        for(int i = 0; i < list.Count; i++) {
            if(!list[i].Bought) {
                return i;
            }
        }

        return list.Count;
    }

    /// <summary>
    /// Coins add one stamina point, meats refill to the cap, and video requests a rewarded ad whose
    /// reward is not applied in this method. Every route requires stamina below the cap.
    /// </summary>
    public void BuyStamina(Currency currency, int price) {
        if(currency == Currency.coins) {
            // Both conditions must hold, so at full stamina nothing is charged.
            if(price <= GameSettings.Instance.saveData.player.coins && stamina < GetUpgradeMaxStaminaValue()) {
                GameSettings.Instance.saveData.player.coins -= price;
                AddStamina(1);
                UiHeader.Instance.UpdateCoins(true);
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
            } else {
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
            }
        } else if(currency == Currency.meats) {
            if(price <= GameSettings.Instance.saveData.player.meats && stamina < GetUpgradeMaxStaminaValue()) {
                GameSettings.Instance.saveData.player.meats -= price;
                // Adding the whole cap and letting AddStamina clip it fills stamina exactly to the
                // cap; for example, stamina 2 with cap 7 ends at 7.
                AddStamina(GetUpgradeMaxStaminaValue());
                UiHeader.Instance.UpdateMeats(true);
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
            } else {
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
            }
        } else if(currency == Currency.video) {
            if(stamina < GetUpgradeMaxStaminaValue()) {
                // For video, the price argument is unused and nothing is charged; the Epic sound
                // plays as soon as the ad is requested.
                AdsController.Instance.ShowRewardedAd(AdsController.VideoReward.oneStamina);
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
            } else {
                AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
            }
        }
    }

    /// <summary>
    /// Adds amount, clips the result to the cap, then logs and saves; for example, stamina 6, cap 7
    /// and amount 3 give 7. No lower bound is applied.
    /// </summary>
    public void AddStamina(int amount) {
        stamina = stamina + amount;
        stamina = Mathf.Min(stamina, GetUpgradeMaxStaminaValue());
        Analytics.Instance.LogAddStamina(amount);
        GameSettings.Instance.SaveAll();
    }

    /// <summary>
    /// Gives progress toward the next refill point, from 0 at the start of the countdown to 1 at
    /// its end, and 0 at full stamina. With STAMINA_REFILL_TIME 10 the interval is 600000 ms, so
    /// 150000 ms left gives 1 − 0.25 = 0.75. After staminaRefillTime passes, the remaining time is
    /// negative and the result goes above 1.
    /// </summary>
    public float NextStaminaPercentage() {
        if(stamina < GetUpgradeMaxStaminaValue()) {
            System.TimeSpan diff = staminaRefillTime - System.DateTime.UtcNow;
            // The cast to float makes the division floating-point even though the divisor is an
            // int.
            return 1 - ((float)(int)diff.TotalMilliseconds / (STAMINA_REFILL_TIME * 60 * 1000));
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Records a played match, then spends one point unless FULL_STAMINA is on or stamina is not
    /// above 0. It saves in every case.
    /// </summary>
    public void UseStamina() {
        Debug.Log("useStamina");
        GameSettings.Instance.saveData.stats.matchesPlayed++;
        if(!GameSettings.Instance.FULL_STAMINA && stamina > 0) {
            // The countdown restarts only when the previous one has expired or when the first
            // point is spent from full, so later matches do not push back a running countdown.
            if((staminaRefillTime - System.DateTime.UtcNow).TotalSeconds <= 0 || stamina == GetUpgradeMaxStaminaValue()) {
                staminaRefillTime = System.DateTime.UtcNow.AddMinutes(STAMINA_REFILL_TIME);
            }
            stamina = stamina - 1;
        }
        GameSettings.Instance.SaveAll();
    }

    /// <summary>
    /// Buys the hero once with its configured currency. If the hero is already owned, its currency
    /// is neither coins nor meats, or the balance is short, nothing changes; only the short balance
    /// plays NoMoney.
    /// </summary>
    public void Buy() {
        if(!isBought) {
            if(currency == Currency.coins) {
                if(price <= GameSettings.Instance.saveData.player.coins) {
                    Analytics.Instance.LogPurchaseEvent(name);
                    GameSettings.Instance.saveData.stats.heroesBought++;
                    AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
                    isBought = true;
                    GameSettings.Instance.saveData.player.coins -= price;
                    UiHeader.Instance.UpdateCoins(true);
                    GameSettings.Instance.SaveAll();
                } else {
                    AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
                }
            } else if(currency == Currency.meats) {
                if(price <= GameSettings.Instance.saveData.player.meats) {
                    Analytics.Instance.LogPurchaseEvent(name);
                    GameSettings.Instance.saveData.stats.heroesBought++;
                    AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.Epic);
                    isBought = true;
                    GameSettings.Instance.saveData.player.meats -= price;
                    UiHeader.Instance.UpdateMeats(true);
                    GameSettings.Instance.SaveAll();
                } else {
                    AudioManager.Instance.PlayUiOneShotSound(AudioManager.SoundType.NoMoney);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns one past the highest bought attack tier, or 0 if none. Because tiers are bought in
    /// order this equals the number bought; for example, [true, true, false] gives 2.
    /// </summary>
    public int GetUpgradeAttackIndex() {
        int value = 0;
        for(int i = 0; i < upgradesAttack.Count; i++) {
            if(upgradesAttack[i].Bought) {
                value = i + 1;
            }
        }

        return value;
    }

    /// <summary>
    /// Effective attack starts at 1 and adds each bought tier; for example, bought tiers worth 2
    /// and 3 give 6. The attack field is not read here.
    /// </summary>
    public int GetUpgradeAttackValue() {
        int value = 1;
        for(int i = 0; i < upgradesAttack.Count; i++) {
            if(upgradesAttack[i].Bought) {
                value += upgradesAttack[i].value;
            }
        }

        return value;
    }

    /// <summary>
    /// Base health plus the bought health tiers; for example, health 100 with a bought tier of 20
    /// and an unbought tier of 30 gives 120.
    /// </summary>
    public int GetUpgradeHealthValue() {
        int value = health;
        for(int i = 0; i < upgradesHealth.Count; i++) {
            if(upgradesHealth[i].Bought) {
                value += upgradesHealth[i].value;
            }
        }

        return value;
    }

    /// <summary>
    /// This is the stamina cap used by Upgrade, BuyStamina, AddStamina, NextStaminaPercentage and
    /// UseStamina; for example, maxStamina 5 with a bought tier worth 2 gives 7.
    /// </summary>
    public int GetUpgradeMaxStaminaValue() {
        int value = maxStamina;
        for(int i = 0; i < upgradesStamina.Count; i++) {
            if(upgradesStamina[i].Bought) {
                value += upgradesStamina[i].value;
            }
        }

        return value;
    }

    /// <summary>
    /// Base damage plus every bought damage tier.
    /// </summary>
    public int GetUpgradeDamageValue() {
        int value = damage;
        for(int i = 0; i < upgradesDamage.Count; i++) {
            if(upgradesDamage[i].Bought) {
                value += upgradesDamage[i].value;
            }
        }

        return value;
    }
}
