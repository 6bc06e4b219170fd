/*
 * A scene script that Awaker starts: OnAwake from Awaker's Awake, OnStart from its Start.
 */
public interface IAwakeable
{
    void OnAwake();
    void OnStart();
}
