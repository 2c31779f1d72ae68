/*
 * One row of a nested construction selection menu: it shows or hides, rebuilds from a value and
 * dictionary, resolves an identifier, and exposes a child row.
 */
using System.Collections;
using UnityEngine;

public interface IConstructionSortRow
{
    void Show();
    void Hide( bool hideChildren );
    void SetIdentifier( ConstructionAttachmentIdentifier currentIdentifier );
    /// <summary>
    /// Returns a bool reporting the rebuild result.
    /// </summary>
    bool Rebuild( object currentValue, IDictionary dictionary );
    ConstructionAttachmentIdentifier ResolveIdentifier();
    void SetHighlightPosition( Transform target );
    void SetSelectionFinished( bool isFinished );
    void PopInstant();
    void Increment();
    IConstructionSortRow GetChildRow();
    void Initialize();
}
