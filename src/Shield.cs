/*
 * A shield part: it has no behaviour of its own beyond a part's (it takes hits with its armour).
 */
public class Shield : Additional
{
}
