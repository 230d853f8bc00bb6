/*
 * Shows one road tile as a start, end, straight, jump or turn piece, chosen from its own direction
 * and the direction of the tile before it, and rotates it to match. SetType clears the tile and
 * picks the piece; SetScale then sizes the straight piece or swaps in the small one; ShowTutorial
 * lights the tap hint of the piece showing. Corner, jump end and trash objects linked to the tile
 * are toggled with it by Run. A static counter shared by all tiles cycles the straight-piece
 * sprites in the order tiles are set.
 */
using UnityEngine;
using DG.Tweening;

public class MapChild : MonoBehaviour
{
    public GameObject action, star;
    public GameObject upright;
    public GameObject uprightTap;
    public GameObject upleft, upleftTap;
    public GameObject rightup, rightupTap;
    public GameObject leftup, leftupTap;
    public GameObject normal, small;
    public GameObject start, end;
    public GameObject jump, jumpTap;

    public Sprite[] normalSprites;

    // 아래 오브젝트는 스스로 할당한다.
    [HideInInspector]
    public GameObject corner;//코너
    [HideInInspector]
    public GameObject jumpEnd; // 점프 끝 블럭
    [HideInInspector]
    public TrashChild trash;

    private SpriteRenderer normal_top_image;
    private SpriteRenderer normal_bottom_image;
    private SpriteRenderer actionSpriteRenderer;

    /// <summary>
    /// The piece actually shown, which can differ from playerState.mapType: a RIGHTUP tile after a
    /// straight one is a RIGHT turn. Reset does not clear it.
    /// </summary>
    private MapType actualType;
    [HideInInspector]
    public PlayerState playerState = new PlayerState();

    /// <summary>
    /// Counts straight pieces across all tiles to pick the next sprite.
    /// </summary>
    public static int NORMAL_ROAD_COUNT = 0;

    /// <summary>
    /// Hides every piece and hint, zeroes rotation, sets scale 1 and drops the links, so a reused
    /// tile keeps nothing of its earlier role. Unity also calls a method of this name when the
    /// component is reset in the editor. Tap hints are checked for null; the other pieces are
    /// expected to be assigned.
    /// </summary>
    void Reset()
    {
        action.SetActive(false);
        star.SetActive(false);

        upright.SetActive(false);
        upleft.SetActive(false);
        rightup.SetActive(false);
        leftup.SetActive(false);
        normal.SetActive(false);
        small.SetActive(false);
        jump.SetActive(false);
        start.SetActive(false);
        end.SetActive(false);

        transform.SetRotation2D(0);
        transform.SetScale(1);
        if (upleftTap)
        {
            upleftTap.SetActive(false);
        }
        if (uprightTap)
        {
            uprightTap.SetActive(false);
        }
        if (leftupTap)
        {
            leftupTap.SetActive(false);
        }
        if (rightupTap)
        {
            rightupTap.SetActive(false);
        }
        if (jumpTap)
        {
            jumpTap.SetActive(false);
        }

        trash = null;
        corner = null;
        jumpEnd = null;
    }

    void Awake()
    {
        actionSpriteRenderer = action.GetComponent<SpriteRenderer>();
        // The straight piece needs at least two children: child 0 is scaled in SetScale, child 1
        // is the bottom sprite, and an optional child 2 is the top sprite.
        normal_bottom_image = normal.transform.GetChild(1).GetComponent<SpriteRenderer>();
        if (normal.transform.childCount >= 3)
        {
            normal_top_image = normal.transform.GetChild(2).GetComponent<SpriteRenderer>();
        }
    }

    public void FillColor(Color color)
    {
        // Only the colour changes; the current alpha is kept, so red on a tile at alpha 0.5 stays
        // at 0.5.
        color.a = actionSpriteRenderer.color.a;
        actionSpriteRenderer.color = color;
    }

    public void Run(bool active, bool animate)
    {
        gameObject.SetActive(active);

        if (corner != null)
        {
            corner.SetActive(active);
        }

        if (jumpEnd != null)
        {
            jumpEnd.SetActive(active);
        }

        // Trash is toggled only while MapRegenaration.instance.onTrash is set; otherwise it keeps
        // its state.
        if (trash != null && MapRegenaration.instance.onTrash)
        {
            trash.SetActive(active);
        }

    }

    public void SetType(PlayerState code, MapType preType)
    {

        Reset();
        // Values are copied into this tile's own state, and isStar is always cleared.
        playerState.mapType = code.mapType;
        playerState.isJump = code.isJump;
        playerState.atTime = code.atTime;
        playerState.isSmall = code.isSmall;

        playerState.isStar = false;

        // The action sprite shows for NORMAL and every MapType ordered after it.
        action.SetActive(playerState.mapType >= MapType.NORMAL);

        if (playerState.mapType == MapType.START)
        {
            start.SetActive(true);
            actualType = MapType.START;
        }
        else if (playerState.mapType == MapType.END)
        {
            end.SetActive(true);
            actualType = MapType.END;
        }
        else if (playerState.mapType == MapType.NORMAL)
        {
            // isNewVersion returns true, so isJump alone chooses between the jump and straight
            // piece here and in the branches below.
            if (playerState.isJump && isNewVersion())
            {
                // 기존 맵이었을때 점프 해야됨.
                jump.SetActive(true);
                actualType = MapType.JUMP;
            }
            else
            {
                normal.SetActive(true);
                actualType = MapType.NORMAL;
            }

            // A straight tile keeps the direction of the tile before it: 0 after UP or NORMAL, 45
            // after LEFTUP, -45 after RIGHTUP, and Reset's 0 otherwise.
            if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                transform.SetRotation2D(0);
            }
            else if (preType == MapType.LEFTUP)
            {
                transform.SetRotation2D(45);
            }
            else if (preType == MapType.RIGHTUP)
            {
                transform.SetRotation2D(-45);
            }
        }
        else if (playerState.mapType == MapType.UP)
        {
            // An UP tile after UP or NORMAL is straight at 0; after a diagonal it shows the leftup
            // or rightup piece matching that diagonal.
            if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                // 기존 맵이었을때 점프 해야됨.
                if (playerState.isJump && isNewVersion())
                {
                    jump.SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    normal.SetActive(true);
                    actualType = MapType.NORMAL;
                }

                transform.SetRotation2D(0);
            }
            else if (preType == MapType.LEFTUP)
            {
                leftup.SetActive(true);
                actualType = MapType.LEFTUP;
            }
            else if (preType == MapType.RIGHTUP)
            {
                rightup.SetActive(true);
                actualType = MapType.RIGHTUP;
            }
        }
        else if (playerState.mapType == MapType.RIGHTUP)
        {
            // A diagonal that continues is a straight piece turned -45; entered from UP or NORMAL
            // it shows the upright turn, typed RIGHT. Other pairings, such as RIGHTUP after
            // LEFTUP, show no piece and leave actualType unchanged.
            if (preType == MapType.RIGHTUP)
            {
                if (playerState.isJump && isNewVersion())
                {
                    jump.SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    normal.SetActive(true);
                    actualType = MapType.NORMAL;
                }

                transform.SetRotation2D(-45);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                upright.SetActive(true);
                actualType = MapType.RIGHT;
            }
        }
        else if (playerState.mapType == MapType.LEFTUP)
        {
            // Mirrors the RIGHTUP case with +45 and the upleft turn typed LEFT.
            if (preType == MapType.LEFTUP)
            {
                if (playerState.isJump && isNewVersion())
                {
                    jump.SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    normal.SetActive(true);
                    actualType = MapType.NORMAL;
                }
                transform.SetRotation2D(45);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                upleft.SetActive(true);
                actualType = MapType.LEFT;
            }
        }

        if (normal.activeSelf && normalSprites.Length > 0)
        {
            // Example with three sprites: the fifth straight piece set on any tile finds the count
            // at 4 and gets sprite 4 % 3 = 1; top and bottom share it.
            int spriteIndex = NORMAL_ROAD_COUNT % normalSprites.Length;
            normal_bottom_image.sprite = normalSprites[spriteIndex];
            if (normal_top_image != null)
            {
                normal_top_image.sprite = normalSprites[spriteIndex];
            }
            NORMAL_ROAD_COUNT++;
        }
    }

    /// <summary>
    /// Reads which piece is active, so it must follow SetType.
    /// </summary>
    public void ShowTutorial()
    {
        if (upleftTap)
            upleftTap.SetActive(upleft.activeSelf);
        if (uprightTap)
            uprightTap.SetActive(upright.activeSelf);
        if (leftupTap)
            leftupTap.SetActive(leftup.activeSelf);
        if (rightupTap)
            rightupTap.SetActive(rightup.activeSelf);
        if (jumpTap)
            jumpTap.SetActive(jump.activeSelf);
    }

    /// <summary>
    /// 현재 맵의 이전 타입으로 각도를 반환합니다.
    /// </summary>
    public float GetRotateByType()
    {
        // Straight and jump pieces report their world z-angle from GetRotation2D, such as -45 on a
        // RIGHTUP run; left turns give 22.5, and every other case, including right turns and
        // start, end or small tiles, gives -22.5.
        if (normal.activeSelf || jump.activeSelf)
        {
            return transform.GetRotation2D();
        }
        else if (leftup.activeSelf || upleft.activeSelf)
        {
            return 22.5f;
        }
        else
        {
            return -22.5f;
        }
    }

    public bool isNewVersion()
    {
        return true;
    }

    public void SetScale(float x, float y)
    {
        // x only picks the piece, below 1 the small one and otherwise the straight one, overriding
        // what SetType showed; y is the height.
        small.SetActive(x < 1);
        normal.SetActive(x >= 1);

        if (x < 1)
        {
            // The small sprite takes height y and the second child is scaled to y with its x scale
            // kept; the tile is then typed SMALL.
            Vector2 sprSize = small.transform.GetChild(0).GetComponent<SpriteRenderer>().size;
            sprSize.y = y;
            float scaleX = small.transform.GetChild(1).GetScaleX();

            small.transform.GetChild(0).GetComponent<SpriteRenderer>().size = sprSize;
            small.transform.GetChild(1).SetScale(scaleX, y);

            actualType = MapType.SMALL;
        }
        else
        {
            float scaleX = normal.transform.GetChild(0).GetScaleX();
            normal.transform.GetChild(0).SetScale(scaleX, y);

            var bottomImage = normal.transform.GetChild(1).GetComponent<SpriteRenderer>();

            // With two children the bottom sprite takes the whole height; with a top sprite each
            // takes half, the top moves to local height y, and both get the same random horizontal
            // flip.
            if (normal.transform.childCount == 2)
            {
                bottomImage.SetSizeY(y);
            }
            else
            {
                bottomImage.SetSizeY(y * 0.5f);
                var topImage = normal.transform.GetChild(2).GetComponent<SpriteRenderer>();
                topImage.SetSizeY(y * 0.5f);
                topImage.transform.SetLocalY(y);

                int flipX = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
                bottomImage.transform.SetScaleX(flipX);
                topImage.transform.SetScaleX(flipX);
            }
        }
    }

    public void SetRandomSprite()
    {


        switch (actualType)
        {
            case MapType.NORMAL:
                break;
            case MapType.SMALL:
                break;
            case MapType.JUMP:
                break;
            case MapType.LEFT:
                break;
            case MapType.LEFTUP:
                break;
            case MapType.RIGHT:
                break;
            case MapType.RIGHTUP:
                break;
        }
    }
}
