/*
 * Keeps a list of GameObjects, each paired with an in-use flag, so objects are shown and hidden
 * instead of created and destroyed. Create fills the list with hidden objects through the creation
 * callback. NewItem hands out the first free object, or appends a new one when all are in use.
 * RemoveItem and RemoveAllItem hide objects and call the removal callback, and Dispose destroys
 * everything. Create must run before NewItem, because it stores the creation callback that growing
 * the pool depends on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GameObject 캐시 클래스.
/// 내부적으로 GameObject 인스턴스(생성,소멸)를 캐싱한다.
/// 
/// </summary>
public class MemoryPool: IEnumerable, IDisposable {
    public GameObject PrefabObject{ get; set; }
    /// <summary>
    /// Called with this pool to build one object; a null result adds nothing to the list.
    /// </summary>
    public delegate GameObject OnCreatePoolGameObject(MemoryPool memoryPool );
    public delegate void OnRemovePoolGameObject(MemoryPool memoryPool, GameObject gameObject );

    /// <summary>
    /// Stored by Create and used again by AppendItem whenever the pool grows.
    /// </summary>
    OnCreatePoolGameObject onCreatePoolGameObject = null;
    OnRemovePoolGameObject onRemovePoolGameObject = null;

    /// <summary>
    /// Order matters: NewItem takes the earliest free entry, and RemoveItem moves returned entries
    /// to the end.
    /// </summary>
    List<GameObjectItem> objectList = new List<GameObjectItem>();

    /// <summary>
    /// 첫 번째 인스턴스부터 해당 객체의 반복자를 가져옵니다.
    /// </summary>
    /// <returns></returns>
    public IEnumerator GetEnumerator()
    {
        if( null == objectList ){
            yield break;
        }

        int count = objectList.Count;
        for( int i = 0; i < count; ++i ){
            GameObjectItem objectItem = objectList[i];
            // Free entries are skipped, so a foreach over the pool sees only objects handed out by
            // NewItem.
            if( objectItem.active ){
                yield return objectItem.gameObject;
            }
        }
    }

    /// <summary>
    /// 초기화 생성
    /// </summary>
    /// <param name="nInitialBufferSize"></param>
    /// <param name="onCreatePoolGameObject"></param>
    /// <param name="onRemovePoolGameObject"></param>
    public void Create ( int nInitialBufferSize, OnCreatePoolGameObject onCreatePoolGameObject, OnRemovePoolGameObject onRemovePoolGameObject = null )
    {
        this.onCreatePoolGameObject = onCreatePoolGameObject;
        this.onRemovePoolGameObject = onRemovePoolGameObject;

        //리스트 생성
        for( int i = 0; i < nInitialBufferSize; ++i ){
            // A null from the callback is skipped, so the pool may start with fewer than
            // nInitialBufferSize objects.
            GameObject createGameObject = onCreatePoolGameObject( this );
            if( null != createGameObject ){
                GameObjectItem item = new GameObjectItem();
                item.active = false;
                item.gameObject = createGameObject;

                //리스트에 넣기 전에 일단 비활성화
                item.gameObject.SetActive( false );

                objectList.Add( item );
            }
        }

    }
    
    /// <summary>
    /// 추가
    /// </summary>
    /// <returns></returns>
    GameObjectItem AppendItem(){
        GameObjectItem objectItem = null;
        // Each appended object is stored hidden and marked free; NewItem then flips both.
        GameObject createGameObject = onCreatePoolGameObject( this );
        if( null != createGameObject ) {
            objectItem = new GameObjectItem();
            objectItem.active = false;
            objectItem.gameObject = createGameObject;

            //리스트에 넣기 전에 일단 비활성화
            objectItem.gameObject.SetActive( false );

            objectList.Add( objectItem );
        }

        return objectItem;
    }

    /// <summary>
    /// 새로운 아이템
    /// </summary>
    /// <returns></returns>
    public GameObject NewItem()
    {
        GameObjectItem objectItem = null;

        int count = objectList.Count;
        for( int i = 0; i < count; ++i ){
            objectItem = objectList[i];
            // Linear scan where the first free entry wins: with [A in use, B free, C free], B is
            // returned.
            if( !objectItem.active ) {
                objectItem.active = true;
                objectItem.gameObject.SetActive( true );

                return objectItem.gameObject;
            }
        }

        //싹 다 활성화되었으면 새로운 객체를 추가한다.
        objectItem = AppendItem(); 
        if( null == objectItem ){
            return null;
        }

        //활성화함.
        objectItem.active = true;
        // Only newly appended objects get unit scale here. Reused ones keep their current scale,
        // which RemoveItem sets to zero, so callers reusing them restore the scale themselves.
        objectItem.gameObject.transform.localScale = Vector3.one;
        objectItem.gameObject.SetActive( true );
        return objectItem.gameObject;
    }

    /// <summary>
    /// 리스트에 지정된 오브젝트를 제거한다.
    /// </summary>
    /// <param name="gameObject"></param>
    public void RemoveItem( GameObject gameObject ){
        if( null == gameObject ){
            return;
        }

        int count = objectList.Count;
        for( int i = 0; i < count; ++i ){
            GameObjectItem objectItem = objectList[i];
            // Reference comparison against the stored object; only the first match is handled.
            if( objectItem.gameObject == gameObject ){
               
                //맨 위로 올리기 위해...
                objectItem.active = false;

                //리스트에서 한번 빼고 다시 넣기
                objectList.Remove( objectItem );
                // Moving the entry to the end delays its reuse: removing A from [A,B,C] gives
                // [B,C,A], so B and C are handed out first. Changing the list inside the loop is
                // harmless because the loop breaks right after.
                objectList.Add( objectItem );

                //크기 초기화
                objectItem.gameObject.transform.localScale = Vector3.zero;
                objectItem.gameObject.SetActive( false );
                break;
            }
        }
        
        //이벤트가 설정되어 있으면 이벤트 호출
        if( onRemovePoolGameObject != null ){
            // Runs after the search with the object passed in, whether or not it was found in the
            // list.
            onRemovePoolGameObject(     this, gameObject );
        }
    }

    /// <summary>
    /// 리스트에 지정된 오브젝트를 제거하지 않고 이벤트만 발생
    /// </summary>
    public void RemoveAllItem( ){
        int count = objectList.Count;
        for( int i = 0; i < count; ++i ){
            GameObjectItem objectItem = objectList[i];
            // Only handed-out entries are notified and hidden; free ones are left as they are. The
            // callback sees each object while it is still active and parented.
            if( null != objectItem && objectItem.active ){
               
                //이벤트가 설정되어 있으면 이벤트 호출
                if( onRemovePoolGameObject != null ) {
                    onRemovePoolGameObject( this, objectItem.gameObject );
                }

                //맨 위로 올리기 위해...
                objectItem.active = false;

                objectItem.gameObject.SetActive( false );
                // Detaching moves the object to the scene root, so it no longer follows its former
                // parent.
                objectItem.gameObject.transform.parent = null;
            }
        }
    }

    /// <summary>
    /// 삭제
    /// </summary>
    public void Dispose( ){
        // Every entry is destroyed, in use or not, and the list is then cleared so the pool holds
        // nothing afterwards.
        int count = objectList.Count;
        for( int i = 0; i < count; ++i ){
            GameObjectItem objectItem = objectList[i];

            //obj 파괴
            GameObject.Destroy( objectItem.gameObject );
        }

        //캐시된 리스트 완전 제거
        objectList.Clear();
    }

    class GameObjectItem{
        public bool active = false;
        public GameObject gameObject;
    }
}
