/*
 * Tracks the objects the player is carrying as a stack, with the top as the current one. Picking
 * up records where an object came from, pushes that record, takes the object out of the game world
 * and hands it to CarryTool. Placing pops the top and passes the next object on. Returning all
 * puts every carried object back using those records. Every stack change nulls handObjects, a
 * cached list rebuilt by GetObjectsInHand, and Init must run to hook the home-time return.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class HandData  {

    [JsonIgnore]
    public Stack<CarryData> hand = new Stack<CarryData>();
    public List<ObjectData> handObjects;

    Model model;

    /// <summary>
    /// Where a carried object came from; hostUID 0 means no host and a null coord means no saved
    /// position, and both are skipped on return.
    /// </summary>
    public class CarryData {
        public int uid;
        public Coord coord;
        public int angle;
        public int hostUID;
        public bool notInGameWorld;

        public CarryData () { }
        public CarryData (ObjectData o) {
            uid = o.uid;
        }
        public CarryData SetCoordAndAngle (Coord c, int angle) {
            this.coord = c;
            this.angle = angle;
            return this;
        }
        public CarryData SetHost (ObjectData host) {
            hostUID = host.uid;
            return this;
        }
    }

    public void Init(Model model) {
        this.model = model;
        model.dateAndTimeData.OnHomeTime += OnHomeTime;
    }

    /// <summary>
    /// Only the top object is checked: if it is a tank or an animal, the whole hand is returned and
    /// the carry tool is deselected on the render thread.
    /// </summary>
    void OnHomeTime() {
        if (hand.Count > 0) {
            ObjectData o = model.GetObjectByUID(hand.Peek().uid);
            if (o != null && (o.tank != null || o.animal != null)) {
                ReturnAllModelThread();
                RenderThread.Do(() => {
                    CarryTool.instance.DeselectToolExternal();
                });
            }
        }
    }

    public void AddObjectToHand (ObjectData o, MouseTool returnTool) {
        CarryData carry = new CarryData(o);
        if (! o.inGameWorld) {
            carry.notInGameWorld = true;
        } else {
            if (o.immobile != null || o.free != null) {
                // The angle is rounded to a multiple of 90: 130 gives 90 and 140 gives 180, and
                // Mathf.RoundToInt sends 135 (1.5) to the even value, giving 180.
                carry.SetCoordAndAngle(o.Get<Coord>(Events.GetPositionCoord), Mathf.RoundToInt(o.Get<int>(Events.GetAngle) / 90f) * 90);
            }
            if (o.hosting.hostObject != null) {
                carry.SetHost(o.hosting.hostObject);
            }
        }

        // The record is pushed and the cache cleared before the object leaves the game world and
        // reaches CarryTool.
        hand.Push(carry);
        handObjects = null;

        if (o.inGameWorld) {
            o.RemoveFromGameWorld(true);
        }
        CarryTool.instance.SetCurrentObjectModelThread(o, returnTool, carry.angle);
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.PlaySound("pick_up_object");
        });
    }

    internal void ItemPlacedFromHand () {
        if (hand.Count > 0) {
            hand.Pop();
            handObjects = null;
            // Passes the new top object, or null once the hand is empty.
            CarryTool.instance.SetCurrentObjectModelThread(GetNextItemFromHand());
        }
    }

    public ObjectData GetNextItemFromHand () {
        if (hand.Count > 0) {
            return model.GetObjectByUID(hand.Peek().uid);
        }
        return null;
    }

    internal void CancelMove () {
    }

    /// <summary>
    /// Stack enumeration runs from top to bottom, so the list starts with the current object.
    /// </summary>
    internal List<ObjectData> GetObjectsInHand () {
        if (handObjects == null) {
            handObjects = new List<ObjectData>();
            foreach (CarryData c in hand) {
                handObjects.Add(model.GetObjectByUID(c.uid));
            }
        }
        return handObjects;
    }

    internal void ReturnAll () {
        ModelThread.Do(() => {
            ReturnAllModelThread();
        });
    }

    /// <summary>
    /// Objects from messages are not placed; the first one only triggers a single reload of both
    /// message grids. Others get, in order, the returned event, host reattachment, placement at the
    /// saved coord and angle, then re-entry to the world.
    /// </summary>
    void ReturnAllModelThread () {
        bool messageReturned = false;
        foreach (CarryData c in hand) {
            ObjectData o = model.GetObjectByUID(c.uid);
            if (c.notInGameWorld) {
                if (o.isFromMessage && ! messageReturned) {
                    messageReturned = true;
                    RenderThread.Do(() => {
                        SingletonPrefab<Backbone>.instance.gameUI.newMessage.ReloadContentsGrid();
                        SingletonPrefab<Backbone>.instance.gameUI.messageWindow.ReloadContentsGrid();
                    });
                }
            } else {
                o.Do(Events.ReturnedToPreviousPosition);
                if (c.hostUID != 0) {
                    ObjectData host = model.GetObjectByUID(c.hostUID);
                    o.Do(Events.AttachToHost, host);
                }
                if (c.coord != null) {
                    o.Do(Events.PlaceAtCoordWithAngle, c.coord, c.angle);
                }
                o.AddToGameWorld();
            }

            RenderThread.Do(() => {
                if (o.sound != null) {
                    o.sound.PlayPlaceSound(o.GetVisualObject());
                }
            });
        }
        hand.Clear();
        handObjects = null;
    }

    internal bool AttemptPickUp (ObjectData objectToPickUp, MouseTool returnTool) {
        string illegalPickup = objectToPickUp.CanBePickedUp();
        // A null reason means pick-up is allowed; true is returned even when the object is dead or
        // neither in the world nor from a message, in which case nothing is added.
        if (illegalPickup == null) {
            if (objectToPickUp.isAlive) {
                if (objectToPickUp.inGameWorld || objectToPickUp.isFromMessage) {
                    ModelThread.model.playerData.handData.AddObjectToHand(objectToPickUp, returnTool);
                }
            }
            return true;
        }
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(illegalPickup, null);
        });
        return false;
    }

    internal bool IsInHand (ObjectData o) {
        foreach (CarryData c in hand) {
            if (c.uid == o.uid) {
                return true;
            }
        }
        return false;
    }

    public ObjectData GetFirstObject () {
        if (hand.Count == 0) return null;
        return model.GetObjectByUID(hand.Peek().uid);
    }

    /// <summary>
    /// Requires a non-empty hand, since Peek throws on an empty stack; the object is fetched before
    /// the pop so it can still be removed from the model after it leaves the stack.
    /// </summary>
    internal void RemoveFirstObjectFromGame () {
        ObjectData o = model.GetObjectByUID(hand.Peek().uid);
        ItemPlacedFromHand();
        model.RemoveObject(o);
    }
}
