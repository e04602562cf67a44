/*
 * Each LateUpdate refreshes activation and runs despawning for every registered zone, then lets
 * only the active zone nearest the camera spawn.
 */
using UnityEngine;

public class MGAiSpawnZoneManager : MonoBehaviour
{
    private MGAiSpawnZone currentZone;

    void LateUpdate()
    {
        currentZone = null;

        for (int i = 0; i < MGAiSpawnZone.spawnZones.Count; i++)
        {
            var zone = MGAiSpawnZone.spawnZones[i];
            zone.CheckActivation();
            zone.DespawnUpdate();

            if (zone.IsActive)
            {
                if (currentZone == null || currentZone.Distance() > zone.Distance())
                    currentZone = zone;
            }
        }

        if (currentZone != null)
            currentZone.SpawnUpdate();
    }
}
