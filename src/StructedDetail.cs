/*
 * A part as the bot's car builder sees it: its slot type, its rating from the lab data, and
 * what the lab data says of its kind (body type, melee or ranged, controllable, position).
 */
public class StructedDetail
{
    public string key;
    public BodySlot.Type type;
    public int rating;
    public BodyBase.Type bodyType;
    public bool isMelee;
    public bool isControllable;
    public PositionType position;

    public StructedDetail(string key, BodySlot.Type type, BodySlot.Size size)
    {
        this.key = key;
        this.type = type;
        if (Laboratory.labData.ContainsKey(key))
        {
            rating = Laboratory.labData[key]["r"].ToInt();
        }
    }
}
