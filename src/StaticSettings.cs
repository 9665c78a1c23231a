/*
 * Asset holding references to shared block, color and build-template sets.
 */
using UnityEngine;

public class StaticSettings : ScriptableObject
{
    public BlockSet blockSet;
    public ColorSet colorSet;
    public BuildTemplatesMaster buildTemplatesMaster;
}
