/*
 * A static event hub for truck and mission events: code subscribes to the static events, and any
 * caller raises one through the matching method on the lazily created instance. The instance holds
 * no state of its own; every event is static, so there is one subscriber list per event, and
 * handlers stay attached until they unsubscribe. If a handler throws, the handlers after it don't
 * run and the exception reaches whoever raised the event.
 */
using System;
using UnityEngine;

public class TruckEvents
{
    public enum EngineEventTypes { START, STARTED, STOP, STOPPED }
    public enum TriggerTypes { GAS_STATION, GARAGE, REST }
    public enum TriggerActionTypes { ENTER, EXIT }

    public delegate void EngineEventAction(EngineEventTypes type);

    public static event EngineEventAction OnEngineAction;
    public static event Action OnMissionAccepted;
    public static event Action OnConnectTrailer;
    public static event Action OnRedLightAction;
    public static event Action OnAccidentAction;
    public static event Action OnSpeedExceededAction;
    /// <summary>
    /// Handlers get the collision type and Unity's Collision data for the contact.
    /// </summary>
    public static event Action<CollisionTrigger.CollisionTypes, Collision> OnCollisionOccurr;
    public static event Action OnDriveMirrorsUse;
    public static event Action<Vehicle.LightsTypes> OnLightsChangedAction;
    public static event Action OnResetVehicle;
    public static event Action<Vehicle> OnSoundHorn;
    /// <summary>
    /// Handlers receive the trigger kind, the GameProduct involved and whether it was entered or
    /// exited.
    /// </summary>
    public static event Action<TriggerTypes, GameProduct, TriggerActionTypes> OnTriggerAction;
    public static event Action OnAcceptMissionEnter;
    public static event Action OnAcceptMissionExit;
    public static event Action OnChooseParkingMode;
    public static event Action OnResetParkingMode;
    public static event Action OnTrailerConnected;
    public static event Action OnTrailerDisconnected;
    /// <summary>
    /// Handlers receive the current amount first, then the capacity, in the order FuelChanged
    /// passes them.
    /// </summary>
    public static event Action<float, float> OnFuelChanged;

    private static TruckEvents instance;

    /// <summary>
    /// Created on first call; because the instance carries no data, every caller gets the same
    /// behaviour from it.
    /// </summary>
    public static TruckEvents GetInstance()
    {
        if (instance == null)
        {
            instance = new TruckEvents();
        }
        return instance;
    }

    /// <summary>
    /// Raise methods call handlers synchronously on the caller's thread in subscription order; the
    /// null check skips the call when nobody subscribed, which would otherwise throw
    /// NullReferenceException.
    /// </summary>
    public void EngineAction(EngineEventTypes type) { if (OnEngineAction != null) OnEngineAction(type); }
    public void MissionAccepted() { if (OnMissionAccepted != null) OnMissionAccepted(); }
    public void ConnectTrailer() { if (OnConnectTrailer != null) OnConnectTrailer(); }
    public void RedLight() { if (OnRedLightAction != null) OnRedLightAction(); }
    public void Accident() { if (OnAccidentAction != null) OnAccidentAction(); }
    public void SpeedExceeded() { if (OnSpeedExceededAction != null) OnSpeedExceededAction(); }
    public void CollisionOccurr(CollisionTrigger.CollisionTypes type, Collision collision) { if (OnCollisionOccurr != null) OnCollisionOccurr(type, collision); }
    public void DriveMirrorsUse() { if (OnDriveMirrorsUse != null) OnDriveMirrorsUse(); }
    public void LightsChanged(Vehicle.LightsTypes type) { if (OnLightsChangedAction != null) OnLightsChangedAction(type); }
    public void ResetVehicle() { if (OnResetVehicle != null) OnResetVehicle(); }
    public void SoundHorn(Vehicle vehicle) { if (OnSoundHorn != null) OnSoundHorn(vehicle); }
    public void TriggerAction(TriggerTypes type, GameProduct product, TriggerActionTypes action) { if (OnTriggerAction != null) OnTriggerAction(type, product, action); }
    public void AcceptMissionEnter() { if (OnAcceptMissionEnter != null) OnAcceptMissionEnter(); }
    public void AcceptMissionExit() { if (OnAcceptMissionExit != null) OnAcceptMissionExit(); }
    public void ChooseParkingMode() { if (OnChooseParkingMode != null) OnChooseParkingMode(); }
    public void ResetParkingMode() { if (OnResetParkingMode != null) OnResetParkingMode(); }
    // notifications only: they must not raise OnConnectTrailer (GameController.ConnectTrailer would recurse)
    public void TrailerConnected() { if (OnTrailerConnected != null) OnTrailerConnected(); }
    public void TrailerDisconnected() { if (OnTrailerDisconnected != null) OnTrailerDisconnected(); }
    public void FuelChanged(float current, float capacity) { if (OnFuelChanged != null) OnFuelChanged(current, capacity); }
}
