/*
 * Unified sound enemy kinds; PlainsSwarm is the only value and the default.
 */
using UnityEngine;

public enum UnifiedSoundEnemyType { PlainsSwarm }
