/*
 * Changes the local player's power the way a boss stone does. Begin plays the stand's activation
 * effects and queues the change, and Update applies it once the stand's delay has passed. While a
 * change is queued, GetSelectedPowerId reports the newest choice rather than the power the player
 * still has. Death or loss of the player clears everything through Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ForsakenPowerWheel;

internal sealed class PowerSelection : IDisposable
{
    private readonly List<PendingPowerSelection> _pendingSelections = [];
    private readonly List<GameObject> _effects = [];
    private readonly Action<string> _logError;
    /// <summary>
    /// Set by the first queued change and kept while changes are queued or tracked effects remain.
    /// </summary>
    private Player _player;
    private string _selectedPowerId;

    internal PowerSelection(Action<string> logError)
    {
        _logError = logError;
    }

    internal bool IsPending => _pendingSelections.Count > 0;

    internal string GetSelectedPowerId(Player player)
    {
        return IsPending && player == _player ? _selectedPowerId : player.GetGuardianPowerName();
    }

    internal bool Begin(Player player, PowerDefinition power)
    {
        if (!CanSelect(player) || !PowerCatalog.IsUnlocked(player, power.Id))
            return false;
        if (GetSelectedPowerId(player) == power.Id)
            return true;
        PendingPowerSelection selection = CreatePendingSelection(player, power);
        if (selection == null)
            return false;
        if (!IsPending)
            _player = player;
        _selectedPowerId = power.Id;
        _pendingSelections.Add(selection);
        return true;
    }

    internal void Update()
    {
        // Destroyed Unity objects compare equal to null, so this drops effects that have already
        // ended.
        _effects.RemoveAll(effect => !effect);

        // With nothing queued, the player is still watched while its effects live, so a death
        // still destroys them.
        if (!IsPending && (!_player || _effects.Count == 0))
        {
            _player = null;
            return;
        }
        if (!_player || _player.IsDead())
        {
            Dispose();
            return;
        }

        // i advances only past entries that are not yet due; removing a due entry shifts the next
        // one into slot i. Several due entries apply in queue order, so the last one wins.
        for (int i = 0; i < _pendingSelections.Count;)
        {
            PendingPowerSelection selection = _pendingSelections[i];
            if (Time.time < selection.ApplyAt)
            {
                ++i;
                continue;
            }
            try
            {
                // Unlock is checked again at apply time. A failed apply is logged and still
                // dequeued, so it is not retried.
                if (PowerCatalog.IsUnlocked(_player, selection.Power.Id))
                    _player.SetGuardianPower(selection.Power.Id);
            }
            catch (Exception exception)
            {
                _logError("Could not apply selected power: " + exception);
            }
            _pendingSelections.RemoveAt(i);
        }
        if (!IsPending)
            _selectedPowerId = null;
    }

    public void Dispose()
    {
        DestroyEffects(_effects);
        _effects.Clear();
        _pendingSelections.Clear();
        _player = null;
        _selectedPowerId = null;
    }

    private PendingPowerSelection CreatePendingSelection(Player player, PowerDefinition power)
    {
        ItemStand itemStand = power.ItemStand;
        if (!itemStand)
        {
            _logError("Could not find the game's trophy-stand effects for " + power.Id + ".");
            return null;
        }

        PendingPowerSelection selection = new()
        {
            Power = power,
            ApplyAt = Time.time + Mathf.Max(itemStand.m_powerActivationDelay, 0.01f)
        };
        List<GameObject> effects = [];
        try
        {
            effects.AddRange(itemStand.m_activatePowerEffects.Create(
                player.transform.position, player.transform.rotation));
            effects.AddRange(itemStand.m_activatePowerEffectsPlayer.Create(
                player.transform.position, Quaternion.identity, player.transform));
        }
        catch (Exception exception)
        {
            // Effects created before the failure are destroyed so none are left untracked.
            DestroyEffects(effects);
            _logError("Could not start power selection: " + exception);
            return null;
        }
        _effects.AddRange(effects);
        return selection;
    }

    private static void DestroyEffects(IEnumerable<GameObject> effects)
    {
        foreach (GameObject effect in effects)
        {
            if (!effect)
                continue;
            if (ZNetScene.instance)
                ZNetScene.instance.Destroy(effect);
            else
                UnityEngine.Object.Destroy(effect);
        }
    }

    private static bool CanSelect(Player player) =>
        player && ZNet.instance && !player.IsDead() && !player.IsTeleporting() &&
        !player.IsSleeping() && !player.InCutscene();
}
