/*
 * A scene script that Awaker updates every frame.
 */
public interface IUpdateable
{
    void OnUpdate();
}
