/*
 * Merges many deformable tk2d sprites into one mesh, with a submesh for each run of sprites
 * sharing a material. Build, run on Awake and in edit mode, resolves the collection instance and
 * creates or clears the owned mesh. It then reorders batchedSprites and writes vertices, UVs,
 * colors and triangles from them. The reorder has to come first: mesh building stops at the first
 * undrawn sprite and relies on undrawn sprites having been moved to the end, and parentId values
 * are rewritten to match the new order.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[AddComponentMenu("Organic2D/tk2d Deformable Sprite Batcher")]
public class o2dtkDeformableSpriteBatcher : MonoBehaviour
{
    /// <summary>
    /// Replaced by a reordered copy on each Build; parentId values index into this array.
    /// </summary>
    public o2dtkBatchedDeformableSprite[] batchedSprites;
    public tk2dSpriteCollectionData spriteCollection;
    /// <summary>
    /// Multiplies every vertex per axis after each sprite's own rotation and position are applied.
    /// </summary>
    [SerializeField]
    Vector3 _scale = Vector3.one;
    
    tk2dSpriteCollectionData spriteCollectionInst;
    
    /// <summary>
    /// Created here with DontSave so it isn't stored in the scene, reused by later builds and
    /// destroyed in OnDestroy.
    /// </summary>
    Mesh mesh;

    void Awake()
    {
        Build();
    }

    protected void OnDestroy()
    {
        // Outside play mode, where this class also runs, only an immediate destroy frees the mesh.
        if (mesh)
        {
            if (Application.isPlaying) Destroy(mesh);
            else DestroyImmediate(mesh);
        }
    }

    public void Build()
    {
        if (spriteCollection != null)
            spriteCollectionInst = spriteCollection.inst;
        else
            spriteCollectionInst = null;
        
        // Clearing the existing mesh instead of replacing it keeps the MeshFilter pointing at the
        // same object across rebuilds.
        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            GetComponent<MeshFilter>().mesh = mesh;
        }
        else
        {
            mesh.Clear();
        }
        
        // With nothing to draw, the cleared mesh stays empty and the renderer's materials are left
        // as they were.
        if (spriteCollectionInst == null || batchedSprites == null || batchedSprites.Length == 0)
        {
            return;
        }
        
        SortBatchedSprites();
        BuildRenderMesh();
    }

    /// <summary>
    /// Orders sprites as reversed opaque, then every other drawn sprite, then undrawn ones, and
    /// remaps parent indices to the new positions.
    /// </summary>
    void SortBatchedSprites()
    {
        List<o2dtkBatchedDeformableSprite> batchedSpritesOpaque = new List<o2dtkBatchedDeformableSprite>();
        List<o2dtkBatchedDeformableSprite> batchedSpritesTransparent = new List<o2dtkBatchedDeformableSprite>();
        List<o2dtkBatchedDeformableSprite> unDrawnSprites = new List<o2dtkBatchedDeformableSprite>();
        
        foreach (o2dtkBatchedDeformableSprite batchedSprite in batchedSprites)
        {
            if (!batchedSprite.IsDrawn)
            {
                unDrawnSprites.Add(batchedSprite);
            }
            else
            {
                tk2dSpriteDefinition spriteDef = spriteCollectionInst.spriteDefinitions[batchedSprite.spriteId];
                //Geometry render queue
                if (spriteDef.materialInst.renderQueue == 2000)
                {
                    batchedSpritesOpaque.Add(batchedSprite);
                }
                else
                {
                    batchedSpritesTransparent.Add(batchedSprite);
                }
            }
        }
        
        //Reverse the order of opaque sprites: closer sprites are drawn first, so rendering in reverse order avoids overdrawing
        batchedSpritesOpaque.Reverse();
        
        List<o2dtkBatchedDeformableSprite> newBatchedSprites = new List<o2dtkBatchedDeformableSprite>(batchedSpritesOpaque.Count+batchedSpritesTransparent.Count+unDrawnSprites.Count);
        newBatchedSprites.AddRange(batchedSpritesOpaque);
        newBatchedSprites.AddRange(batchedSpritesTransparent);
        newBatchedSprites.AddRange(unDrawnSprites);
        
        // Maps each sprite to its new index; a sprite listed twice keeps its last index.
        Dictionary<o2dtkBatchedDeformableSprite,int> spriteIDs = new Dictionary<o2dtkBatchedDeformableSprite, int>();
        int spriteId = 0;
        foreach (o2dtkBatchedDeformableSprite batchedSprite in newBatchedSprites)
        {
            spriteIDs[batchedSprite] = spriteId++;
        }
        
        foreach (o2dtkBatchedDeformableSprite batchedSprite in newBatchedSprites)
        {
            if (batchedSprite.parentId == -1)
                continue;

            // parentId is still an old index here, so it is looked up in batchedSprites before
            // that array is replaced. Example: A opaque, B transparent with parentId 0, C opaque
            // becomes C, A, B, so B.parentId becomes 1.
            batchedSprite.parentId = spriteIDs[batchedSprites[batchedSprite.parentId]];
        }
        
        batchedSprites = newBatchedSprites.ToArray();
    }

    void BuildRenderMesh()
    {
        List<Material> materials = new List<Material>();
        List<List<int>> trianglesSubmeshes = new List<List<int>>();
        
        int totalPositions = 0;
        
        // Stopping at the first undrawn sprite counts exactly the drawn ones, since sorting put
        // them last.
        foreach (o2dtkBatchedDeformableSprite batchedSprite in batchedSprites)
        {
            if (!batchedSprite.IsDrawn)
                break;
            totalPositions += batchedSprite.positions.Length;
        }
               

        Vector3[] vertices = new Vector3[totalPositions];
        Color[] colors = new Color[totalPositions];
        Vector2[] uvs = new Vector2[totalPositions];
        
        int spritesFirstPositionId = 0;
        int totalTriangles = 0;
        
        Material spritesMaterial = null;
        List<int> spritesTriangles = null;
        foreach (o2dtkBatchedDeformableSprite batchedSprite in batchedSprites)
        {
            if (!batchedSprite.IsDrawn)
                break;
            
            tk2dSpriteDefinition spriteDef = spriteCollectionInst.spriteDefinitions[batchedSprite.spriteId];

            // Consecutive sprites with one material share a submesh; a material that recurs after
            // another opens a new one, so M1, M1, M2, M1 yields three submeshes and three material
            // slots.
            if (spriteDef.materialInst != spritesMaterial)
            {
                //Add new submeshes when material is changed
                if (spritesMaterial != null)
                {
                    materials.Add(spritesMaterial);
                    trianglesSubmeshes.Add(spritesTriangles);
                }
                spritesMaterial = spriteDef.materialInst;
                spritesTriangles = new List<int>();
            }
            
            Vector2[] thisSpritesUVs = new Vector2[batchedSprite.positions.Length];
            UpdateUVs(ref thisSpritesUVs, batchedSprite.positions, batchedSprite.firstPairUVCrop, batchedSprite.lastPairUVCrop, batchedSprite.horizontalPairs, spriteDef);
            
            // Positions form a strip of pairs: n positions give n/2 - 1 quads of two triangles
            // each, so 6 positions need 12 indices.
            int[] thisSpritesIndices = new int[(batchedSprite.positions.Length-2)*3];
            UpdateThisSpritesIndices(ref thisSpritesIndices, batchedSprite.positions.Length, batchedSprite.reversedTriangulationQuad);
            
            foreach (int index in thisSpritesIndices)
            {
                // Shifts local indices by where this sprite's vertices start in the shared arrays;
                // after a 4-position sprite, the next sprite's index 0 becomes 4.
                spritesTriangles.Add(spritesFirstPositionId + index);
            }
            
            for (int i = 0; i < batchedSprite.positions.Length; i++)
            {
                // Local scale applies to x and y only, then rotation, then position, then the
                // batcher's _scale; local (1,2,0), scale (2,2), no rotation and position (3,0,0)
                // give (5,4,0) at unit _scale.
                Vector3 pos = new Vector3(batchedSprite.positions[i].x * batchedSprite.localScale.x, batchedSprite.positions[i].y * batchedSprite.localScale.y, batchedSprite.positions[i].z);
                pos = batchedSprite.rotation * pos;
                pos += batchedSprite.position;
                pos = new Vector3(pos.x * _scale.x, pos.y * _scale.y, pos.z * _scale.z);
                vertices[spritesFirstPositionId + i] = pos;
                uvs[spritesFirstPositionId + i] = thisSpritesUVs[i];
                
                Color col = batchedSprite.colors[i];
                // With premultipliedAlpha set, rgb is scaled by alpha: (1, 0.5, 0, 0.5) becomes
                // (0.5, 0.25, 0, 0.5).
                if (spriteCollectionInst.premultipliedAlpha)
                {
                    col.r *= col.a;
                    col.g *= col.a;
                    col.b *= col.a;
                }
                colors[spritesFirstPositionId + i] = col;
            }
            
            totalTriangles += thisSpritesIndices.Length;
            
            spritesFirstPositionId += batchedSprite.positions.Length;
        }
        
        //Also add last opened submesh
        if (spritesTriangles != null)
        {
            materials.Add(spritesMaterial);
            trianglesSubmeshes.Add(spritesTriangles);
        }

        
        if (mesh) 
        {
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.colors = colors;

            // The submesh count is set before SetTriangles addresses each index.
            mesh.subMeshCount = trianglesSubmeshes.Count;
            for (int subMeshIndex = 0; subMeshIndex < trianglesSubmeshes.Count; subMeshIndex++)
            {
                mesh.SetTriangles(trianglesSubmeshes[subMeshIndex].ToArray(), subMeshIndex);
            }
            
            // Bounds are recomputed so culling matches the new vertices.
            mesh.RecalculateBounds();
        }

        // Material k draws submesh k, since both lists grew together.
        renderer.sharedMaterials = materials.ToArray();
    }

    /// <summary>
    /// Quad i uses vertices 2i to 2i+3; the default form splits it along the 2i to 2i+3 diagonal,
    /// the reversed form along 2i+1 to 2i+2. reversedTriangulationQuad needs an entry for each
    /// quad.
    /// </summary>
    void UpdateThisSpritesIndices(ref int[] thisSpritesIndices, int numPositions, bool[] reversedTriangulationQuad)
    {
        //For each quad
        for (int i = 0; i < numPositions / 2 - 1; i++)
        {
            if (reversedTriangulationQuad[i])
            {
                thisSpritesIndices[6*i] = 2*i;
                thisSpritesIndices[6*i + 1] = 2*i + 1;
                thisSpritesIndices[6*i + 2] = 2*i + 2;
                thisSpritesIndices[6*i + 3] = 2*i + 1;
                thisSpritesIndices[6*i + 4] = 2*i + 3;
                thisSpritesIndices[6*i + 5] = 2*i + 2;
            }
            else
            {
                thisSpritesIndices[6*i] = 2*i;
                thisSpritesIndices[6*i + 1] = 2*i + 1;
                thisSpritesIndices[6*i + 2] = 2*i + 3;
                thisSpritesIndices[6*i + 3] = 2*i;
                thisSpritesIndices[6*i + 4] = 2*i + 3;
                thisSpritesIndices[6*i + 5] = 2*i + 2;
            }
        }
    }
    
    /// <summary>
    /// Places the first and last pairs at the cropped ends of the sprite's default UV span, then
    /// spaces the interior pairs by distance travelled along each side.
    /// </summary>
    void UpdateUVs(ref Vector2[] uvs, Vector3[] positions, float firstPairUVCrop, float lastPairUVCrop, bool horizontalPairs, tk2dSpriteDefinition definition)
    {
        Vector2 firstPairFirstPointDefaultUV = o2dtkDeformableSprite.GetFirstPairFirstPointDefaultUV(definition, horizontalPairs);
        Vector2 firstPairSecondPointDefaultUV = o2dtkDeformableSprite.GetFirstPairSecondPointDefaultUV(definition, horizontalPairs);
        Vector2 lastPairFirstPointDefaultUV = o2dtkDeformableSprite.GetLastPairFirstPointDefaultUV(definition, horizontalPairs);
        Vector2 lastPairSecondPointDefaultUV = o2dtkDeformableSprite.GetLastPairSecondPointDefaultUV(definition, horizontalPairs);
        
        // A crop of 0 keeps the default end; 0.25 moves the first pair a quarter of the way toward
        // the last pair's default UVs.
        uvs[0] = Vector2.Lerp(firstPairFirstPointDefaultUV, lastPairFirstPointDefaultUV, firstPairUVCrop);
        uvs[1] = Vector2.Lerp(firstPairSecondPointDefaultUV, lastPairSecondPointDefaultUV, firstPairUVCrop);

        // The last pair moves toward the first pair's defaults by lastPairUVCrop in the same way.
        uvs[uvs.Length - 2] = Vector2.Lerp(lastPairFirstPointDefaultUV, firstPairFirstPointDefaultUV, lastPairUVCrop);
        uvs[uvs.Length - 1] = Vector2.Lerp(lastPairSecondPointDefaultUV, firstPairSecondPointDefaultUV, lastPairUVCrop);
        
        float width = 0;
        float height = 0;
        // width sums the path through even-indexed positions and height the path through
        // odd-indexed ones.
        for (int i = 1; i < positions.Length/2; i++)
        {
            width += (positions[2*i]-positions[2*i-2]).magnitude;
            height += (positions[2*i+1]-positions[2*i-1]).magnitude;
        }
        
        float partialWidth = 0;
        float partialHeight = 0;
        // Interior pairs take the fraction of length covered so far: even positions at x = 0, 1, 3
        // give width 3, so the middle pair sits a third of the way between the end UVs. With four
        // positions this loop doesn't run.
        for (int i = 1; i < positions.Length/2-1; i++)
        {
            partialWidth += (positions[2*i]-positions[2*i-2]).magnitude;
            partialHeight += (positions[2*i+1]-positions[2*i-1]).magnitude;
            
            uvs[2*i] = Vector2.Lerp(uvs[0], uvs[uvs.Length - 2], partialWidth/width);
            uvs[2*i+1] = Vector2.Lerp(uvs[1], uvs[uvs.Length - 1], partialHeight/height);
        }
    }
}
