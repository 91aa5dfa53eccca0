/*
 * Applies save-only fixes, which Load runs after deserializing a save and before
 * DoCreateAndLoadUpgradeCode. The unlockable manager is bound first and auto-unlocks, then a
 * map-specific objective fix runs on every load. The remaining blocks run only when the stored
 * version is at or below their threshold. All blocks share one try, so an exception is logged and
 * every block after it is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Vectrosity;

public partial class Model {
    //! Upgrade a model that is being loaded from a save.
    private void DoLoadUpgradeCode() {
        try {
            // The manager is given this model before AutoUnlockStuff acts, and before the blocks
            // below edit its excludedSpecs and unlockedSpecs.
            playerData.unlockableManager.SetModel(this);
            playerData.unlockableManager.AutoUnlockStuff(true);
            
            // This fix is not gated by version, so the condition value is rewritten on every load
            // of that map. The break stops at the first matching section.
            if(mapName == "campaign-10-megalopolis") {
                foreach(var section in playerData.scenario.sections) {
                    if(section.sectionId == "megalopolis_rank_12_c") {
                        section.objectives[2].conditions[0].tank.volume = 1080;    
                        break;
                    }
                }

            }

            if(Utility.IsVersionOlderThanOrEqualTo(version, 1, 4, 7)) {
                if(playerData.nameNumbers.ContainsKey("giftShop")) {
                    // The giftShop counter is copied, not moved, so both keys hold the same number
                    // afterwards.
                    playerData.nameNumbers["giftShopCategory"] = playerData.nameNumbers["giftShop"];
                }
            }
            if(Utility.IsVersionOlderThanOrEqualTo(version, 1, 6, 2)) {
                foreach(var message in playerData.logManager.messages) {
                    // Only one empty insert is added, so a message with four inserts reaches five.
                    if(message.id == "growthEvent" && message.inserts.Count < 5) {
                        message.inserts.Add("");
                    }
                }
            }
            if(Utility.IsVersionOlderThanOrEqualTo(version, 2, 0, 6)) {
                if(scenarioSetup != null) {
                    if(scenarioSetup.fishAvailability <= 0) {
                        if(playerData != null && playerData.scenario != null && playerData.scenario.sections != null) {
                            foreach(var section in playerData.scenario.sections) {
                                if(section.objectives != null) {
                                    foreach(var objective in section.objectives) {
                                        if(objective.conditions != null) {
                                            foreach(var cond in objective.conditions) {
                                                if(cond.tank != null && cond.tank.hostsMany != null) {
                                                    foreach(var host in cond.tank.hostsMany) {
                                                        var id = host.id;
                                                        // When fishAvailability is zero or below, every
                                                        // hostsMany entry in any tank condition is set to a
                                                        // quantity of 1.
                                                        host.quantity = 1;
                                                    }    
                                                }                                            
                                            }    
                                        }                                        
                                    }    
                                }                                
                            }    
                        }

                    }
                }
            }
            //Older saves of these maps could have incorrect oneway unlocks. This fixes that:
            if(Utility.IsVersionOlderThanOrEqualTo(version, 2, 3, 2)) {
                if(ExcludeOneways.Contains(mapName)) {
                    // Together these two changes leave oneway excluded and no longer unlocked on
                    // the maps in ExcludeOneways.
                    playerData.unlockableManager.excludedSpecs.Add("oneway");
                    playerData.unlockableManager.unlockedSpecs.Remove("oneway");
                }
            }
            //Fix an issue with staff disallowed skills being stored without their skill prefix.
            if(Utility.IsVersionOlderThanOrEqualTo(version, 2, 3, 6)) {
                foreach(var o in objects.Where(o=>o.staff!=null && o.staff.disallowedSkills != null)) {
                    var disallowedSkill = HashSetPool<string>.GetHashSet();
                    // The old names are copied into a pooled set because disallowedSkills is
                    // cleared and refilled. Each old name is prefixed with every listed skill the
                    // staff member has; for example, skills A and B with disallowed x become A_x
                    // and B_x.
                    disallowedSkill.UnionWithNoAlloc(o.staff.disallowedSkills);
                    o.staff.disallowedSkills.Clear();
                    foreach(var skill in disallowedSkill) {
                        foreach(var allSkill in StaffDesign.SkillsInOrder) {
                            if(o.staff.skills.ContainsKey(allSkill)) {
                                o.staff.disallowedSkills.Add("{0}_{1}".Insert(allSkill, skill));
                            }
                        }
                    }
                    disallowedSkill.ReturnToHashSetPool();
                }
            }
            if(Utility.IsVersionOlderThanOrEqualTo(version, 4, 0, 19)) {
                //Make sure fish are enabled.
                if(scenarioSetup != null && scenarioSetup.fishAvailability == 1) {
                    foreach(var spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
                        if(spec.unlockable != null && spec.unlockable.autoExclude) {
                            // When fishAvailability is 1, specs marked autoExclude are taken out
                            // of excludedSpecs so they can be unlocked again.
                            playerData.unlockableManager.excludedSpecs.Remove(spec.id);
                        }
                    }
                }

                //Mark fish that need abyssal conditions as gift fish.
                foreach(var obj in objects) {
                    // Placed animals whose spec has needsAbyssal set are flagged isGift.
                    if(obj.animal != null && obj.GetSpec().animal.stats.needsAbyssal != null) {
                        obj.isGift = true;
                    }
                }
            }
            if(Utility.IsVersionOlderThanOrEqualTo(version,4,2,3)) {
               // Only a balance of exactly 1000000 is raised to 1E7, the same amount Init and
               // sandbox creation set for unlimited money. The game bar is then refreshed on the
               // render thread.
               if(playerData.resources.money == 1000000) {
                    playerData.resources.money = (int)1E7;
                    RenderThread.Do(()=> {
                        SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(playerData.resources.money);
                    });
               }
            }

        } catch(Exception e) {
            Debug.LogException(new Exception("Error trying to upgrade game", e));
        }
    }
}
