/*
 * A ScriptableObject asset for one tutorial page, looked up by its id.
 */
using UnityEngine;

public class TutorialData : ScriptableObject
{
    public string id;
    public string title;
    public string text;
    public Sprite image;
}
