/*
 * Separates non-slash hits from normal slashes and from reflecting slashes.
 */
using UnityEngine;

public enum SlashType { NotSlash, NormalSlash, ReflectingSlash }
