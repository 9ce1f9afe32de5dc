/*
 * Carries a skill name and an integer count, tagged with the C2SMessage attribute.
 */
using UnityEngine;
using UnityEngine.UI;

[C2SMessage]
public class SkillSetting
{
    public string name;
    public int count;
}
