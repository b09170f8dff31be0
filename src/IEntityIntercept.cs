/*
 * Hook that is told of each MapEntity that is added or removed.
 */
using UnityEngine;


public interface IEntityIntercept {
    void NotifyAdd(MapEntity entity);
    void NotifyRemove(MapEntity entity);
}
