/// <summary>
/// Visualises placement validity and an attachment mesh, with a scale override and a reset.
/// </summary>
[SDKScript]
public interface IConstructionPrefabVisualiser
{
    void SetValid( bool valid );
    void SetAttachment( MeshTransform constructionAttachment );
    void ResetInternal();
    void SetOffsetScaleOverride( float value );
}
