/*
 * Builds low-poly models for six leisure structures by issuing primitives to a MeshKit, where each
 * Set call chooses the material and color for every primitive after it until the next Set. Each
 * builder also writes to its StructModel: signs go through Board and PostSign, lanterns and light
 * spots add lighting, Smoke marks an emission point, and Height is set last. The Rng is passed on
 * to Bush and Shade and drives the hot tub foam, so plant shapes, log tints and foam placement
 * vary between builds. Fronts face +Z (Vector3.Back), which is where doors, decks, steps and signs
 * sit.
 */
using System;
using Godot;
using CampingManager.Core;
using Loc = CampingManager.Loc;

namespace CampingManager.View;

public static partial class StructureModels
{
    // ------------------------------------------------------------------ massage
    static void MassageHut(MeshKit k, StructModel m, int variant, Rng r)
    {
        Color wood = new(0.72f,0.62f,0.38f,1f);
        // The darker deck color stays active only for the deck box; the next Set switches to the
        // wall wood.
        k.Set(Mat.Wood,new Color(0.5f,0.38f,0.26f,1f));
        // The deck reaches z=2.5 while the hut core stops at z=1.1, leaving a porch strip in
        // front.
        k.BoxMinMax(new Vector3(-2.85f,0,-2.85f),new Vector3(2.85f,0.2f,2.5f)); // deck
        k.Set(Mat.Wood,wood);
        // A solid inner box gives the hut an opaque core, so the gaps between the slats outside it
        // never show through.
        k.BoxMinMax(new Vector3(-2.4f,0.2f,-2.4f),new Vector3(2.4f,2.5f,1.1f));
        // Slats step 0.25 from -2.5, and the 2.51 bound keeps x=2.5 despite float drift (21
        // positions). On the front wall, positions with |x| up to 0.55 (-0.5 through 0.5) are
        // skipped, which opens the doorway the curtains fill.
        for(float x=-2.5f;x<=2.51f;x+=0.25f){
            k.Cyl(new Vector3(x,0.2f,-2.5f),new Vector3(x,2.5f,-2.5f),0.06f,0.06f,6);
            if(MathF.Abs(x)>0.55f) k.Cyl(new Vector3(x,0.2f,1.2f),new Vector3(x,2.5f,1.2f),0.06f,0.06f,6);
        }
        // With a 0.25 step from -2.5, the last z within 1.21 is 1.0, giving 15 slats per side
        // wall.
        for(float z=-2.5f;z<=1.21f;z+=0.25f){
            k.Cyl(new Vector3(-2.5f,0.2f,z),new Vector3(-2.5f,2.5f,z),0.06f,0.06f,6);
            k.Cyl(new Vector3(2.5f,0.2f,z),new Vector3(2.5f,2.5f,z),0.06f,0.06f,6);
        }
        // The roof is centred at z=-0.65, the midpoint of the core's -2.4 to 1.1 depth.
        k.GableRoof(new Vector3(0,0.2f,-0.65f),5f,3.7f,2.3f,3.8f,0.6f,Mat.Roof,new Color(0.62f,0.52f,0.3f,1f),Mat.Wood,wood,0.25f);
        // doorway curtains
        k.Set(Mat.Cloth,new[]{new Color(0.45f,0.2f,0.45f,1f),new Color(0.2f,0.45f,0.42f,1f),new Color(0.7f,0.35f,0.15f,1f),new Color(0.3f,0.35f,0.6f,1f)}[variant]);
        // The curtain color set above is picked from a four-entry array by variant, so variant
        // must be 0 to 3 or the index throws. The two panels leave a 0.06 slit at x=0.
        k.BoxMinMax(new Vector3(-0.55f,0.2f,1.18f),new Vector3(-0.03f,2.2f,1.22f));
        k.BoxMinMax(new Vector3(0.03f,0.2f,1.18f),new Vector3(0.55f,2.2f,1.22f));
        // The two porch lanterns mirror each other in x and share a color; only their trailing
        // flag differs.
        Lantern(k,m,new Vector3(-1.2f,2.0f,1.55f),new Color(1f,0.7f,0.4f,1f),true);
        Lantern(k,m,new Vector3(1.2f,2.0f,1.55f),new Color(1f,0.7f,0.4f,1f),false);
        // stone path
        k.Set(Mat.Plaster,new Color(0.6f,0.6f,0.58f,1f));
        // Three flattened stones at z 2.7, 3.05 and 3.4, with x alternating between 0 and 0.1, run
        // out past the deck edge.
        for(int i=0;i<3;i++)
            k.Sphere(new Vector3(0.1f*(i%2),0.02f,2.7f+i*0.35f),new Vector3(0.25f,0.05f,0.18f),8,3,0f,1f);
        Bush(k,r,new Vector3(-2.3f,0.7f,2.2f),new Vector3(0.45f,0.6f,0.45f),new Color(0.3f,0.5f,0.25f,1f),25,0.45f);
        Bush(k,r,new Vector3(2.3f,0.7f,2.2f),new Vector3(0.45f,0.6f,0.45f),new Color(0.3f,0.5f,0.25f,1f),25,0.45f);
        Board(k,m,new Vector3(0,2.5f,1.32f),0,2f,0.3f,new Color(0.35f,0.22f,0.12f,1f),"{name}",0.0026f,new Color(0.98f,0.9f,0.75f,1f));
        PostSign(k,m,new Vector3(-1.9f,0,2.75f),0.3f,0.8f,0.5f,1.2f,new Color(0.95f,0.92f,0.85f,1f),
            Loc.N("Please whisper.\nThe whale music\nis concentrating."),0.0014f,new Color(0.2f,0.2f,0.2f,1f));
        m.Height=4f;
    }

    // ------------------------------------------------------------------ sauna
    static void Sauna(MeshKit k, StructModel m, Rng r)
    {
        Color wood=new(0.55f,0.38f,0.22f,1f);
        Plinth(k,-2.4f,-2.4f,2.4f,1f,0.2f);
        k.Set(Mat.Wood,wood.Darkened(0.2f));
        k.BoxMinMax(new Vector3(-2.3f,0.2f,-2.3f),new Vector3(2.3f,2.3f,0.9f));
        // log walls
        for(int i=0;i<8;i++)
        {
            // Eight courses rise 0.27 apart, from y=0.34 up to 2.23.
            float y=0.34f+i*0.27f;
            // Shade draws from r once per course, so all four logs in a course share one random
            // tint.
            k.Set(Mat.Bark,Shade(wood,r,0.08f));
            k.Cyl(new Vector3(-2.6f,y,-2.4f),new Vector3(2.6f,y,-2.4f),0.14f,0.14f,8);
            // The front and left logs sit 0.13 higher, about half a course, so logs on adjacent
            // walls alternate at the corners. The logs also overrun the core by 0.2.
            k.Cyl(new Vector3(-2.6f,y+0.13f,1.0f),new Vector3(2.6f,y+0.13f,1.0f),0.14f,0.14f,8);
            k.Cyl(new Vector3(-2.4f,y+0.13f,-2.6f),new Vector3(-2.4f,y+0.13f,1.2f),0.14f,0.14f,8);
            k.Cyl(new Vector3(2.4f,y,-2.6f),new Vector3(2.4f,y,1.2f),0.14f,0.14f,8);
        }
        // The roof is centred at z=-0.7, the midpoint of the -2.4 to 1.0 log walls.
        k.GableRoof(new Vector3(0,0.2f,-0.7f),4.8f,3.4f,2.1f,3.4f,0.45f,Mat.Roof,new Color(0.22f,0.22f,0.24f,1f),Mat.Wood,wood,0.12f);
        Door(k,new Vector3(-0.8f,0.2f,1.12f),0.8f,1.9f,Vector3.Back,new Color(0.62f,0.45f,0.28f,1f),DarkWood,true);
        Window(k,new Vector3(1.0f,1.5f,1.12f),0.55f,0.45f,Vector3.Back,DarkWood,false,false);
        k.Set(Mat.Metal,new Color(0.3f,0.3f,0.32f,1f));
        // A chimney pipe with a wider cap on top; Smoke is placed 0.1 above the cap's 4.0 top.
        k.Cyl(new Vector3(1.3f,2.8f,-1.6f),new Vector3(1.3f,3.9f,-1.6f),0.12f,0.12f,10);
        k.Cyl(new Vector3(1.3f,3.9f,-1.6f),new Vector3(1.3f,4.0f,-1.6f),0.20f,0.20f,10);
        m.Smoke=new Vector3(1.3f,4.1f,-1.6f);
        // deck in front with a bench, a bucket and towels
        k.Set(Mat.Wood,new Color(0.6f,0.45f,0.3f,1f));
        // The deck covers z 1.0 to 2.6, from the front wall out to the sign.
        k.BoxMinMax(new Vector3(-2.4f,0,1.0f),new Vector3(2.4f,0.12f,2.6f));
        Bench(k,new Vector3(1.2f,0.12f,2.1f),Mathf.Pi,1.5f);
        k.Set(Mat.Wood,MidWood);
        // The bucket is a tapered cylinder. The hoop at y=0.3 sits midway up its 0.12 to 0.45
        // height, and the ladle beam leans out from its rim.
        k.Cyl(new Vector3(-1.9f,0.12f,2.1f),new Vector3(-1.9f,0.45f,2.1f),0.2f,0.24f,12,true,false);
        k.Set(Mat.Metal,new Color(0.7f,0.55f,0.3f,1f));
        k.Torus(new Vector3(-1.9f,0.3f,2.1f),Vector3.Up,0.23f,0.02f,12,4);
        k.Set(Mat.Wood,DarkWood);
        k.Beam(new Vector3(-1.95f,0.45f,2.1f),new Vector3(-1.6f,0.8f,2.25f),0.03f);
        k.Set(Mat.Cloth,White);
        // Towels are stacked with centres at 0.17, 0.25 and 0.33. They are 0.07 thick, so 0.01
        // gaps separate them.
        for(int i=0;i<3;i++) k.Box(new Vector3(0.3f,0.17f+i*0.08f,2.3f),new Vector3(0.5f,0.07f,0.35f));
        // sign
        Board(k,m,new Vector3(0,2.55f,1.18f),0,1.8f,0.3f,new Color(0.3f,0.18f,0.1f,1f),"{name}",0.0026f,new Color(1f,0.9f,0.75f,1f));
        PostSign(k,m,new Vector3(-2.3f,0,2.8f),0.3f,0.9f,0.5f,1.2f,new Color(0.95f,0.92f,0.85f,1f),
            Loc.N("90 degrees.\nTowels: required.\nSmall talk: banned."),0.0014f,new Color(0.2f,0.15f,0.1f,1f));
        // A warm spot sits 2 above the deck, in front of the door.
        m.Lights.Add(new LightSpot{Pos=new Vector3(0,2f,2f),Color=new Color(1f,0.75f,0.45f,1f),Range=6f,Energy=1f});
        m.Height=4f;
    }

    // ------------------------------------------------------------------ hot tub
    static void HotTub(MeshKit k, StructModel m, Rng r)
    {
        // gazebo platform
        k.Set(Mat.Wood,new Color(0.52f,0.4f,0.28f,1f));
        k.BoxMinMax(new Vector3(-2.9f,0,-2.9f),new Vector3(2.9f,0.04f,2.9f));
        Color barrel=new(0.62f,0.38f,0.22f,1f);
        // the tub: a tall sided drum, open on top with a water disc
        k.Set(Mat.Wood,barrel);
        // The lathe profile runs up the outer wall at radius 1.85, across a 0.12 rim and down the
        // inner wall at 1.73, giving the tub a wall thickness. The tile disc at y=0.05 closes the
        // bottom.
        k.Lathe(Vector3.Zero,new[]{new Vector2(1.85f,0),new Vector2(1.85f,0.95f),new Vector2(1.73f,0.95f),new Vector2(1.73f,0.05f)},28,false,false);
        // metal hoops
        k.Set(Mat.Metal,new Color(0.25f,0.25f,0.27f,1f));
        // The hoops at radius 1.86 sit just outside the 1.85 outer wall, so they show on its
        // surface.
        k.Torus(new Vector3(0,0.25f,0),Vector3.Up,1.86f,0.025f,28,4);
        k.Torus(new Vector3(0,0.75f,0),Vector3.Up,1.86f,0.025f,28,4);
        // floor tiles
        k.Set(Mat.Tile,new Color(0.25f,0.45f,0.5f,1f));
        k.Disc(new Vector3(0,0.05f,0),1.73f,Vector3.Up,28);
        // water + foam surface
        k.Set(Mat.Water,new Color(0.35f,0.6f,0.62f,0.6f));
        // The water lies 0.15 below the 0.95 rim and is drawn with 0.6 alpha.
        k.Disc(new Vector3(0,0.80f,0),1.73f,Vector3.Up,28);
        k.Set(Mat.Matte,new Color(0.9f,0.96f,0.98f,1f));
        for(int i=0;i<26;i++)
        {
            // A random angle and radius place each of the 26 foam blobs inside radius 1.55, clear
            // of the 1.73 inner wall. Because the radius is uniform, blobs crowd toward the
            // centre.
            float ang=r.Range(0,6.2831855f),rad=r.Range(0,1.55f);
            // Blobs sit at y=0.81, just above the water disc at 0.80.
            k.Sphere(new Vector3(MathF.Sin(ang)*rad,0.81f,MathF.Cos(ang)*rad),new Vector3(0.05f,0.02f,0.05f),5,3,-1f,1f);
        }
        // steps
        k.Set(Mat.Wood,barrel.Darkened(0.1f));
        // A two-step stair: 0.32 high from z 1.8 to 2.2, then 0.16 high to 2.55. At x=±0.5 the tub
        // wall lies at z≈1.78, so the top step starts just outside it.
        k.BoxMinMax(new Vector3(-0.5f,0,1.8f),new Vector3(0.5f,0.32f,2.2f));
        k.BoxMinMax(new Vector3(-0.5f,0,2.2f),new Vector3(0.5f,0.16f,2.55f));
        // changing shed door side
        k.Set(Mat.Wood,DarkWood);
        // The changing screen fills the front-left corner: posts at z 2.0 and 1.2, a rail at y
        // 1.15 spanning them, and a cloth hanging below.
        k.Box(new Vector3(-2.55f,0.6f,2.0f),new Vector3(0.06f,1.2f,0.06f));
        k.Box(new Vector3(-2.55f,0.6f,1.2f),new Vector3(0.06f,1.2f,0.06f));
        k.Box(new Vector3(-2.55f,1.15f,1.6f),new Vector3(0.05f,0.05f,0.9f));
        k.Set(Mat.Cloth,new Color(0.95f,0.95f,0.92f,1f));
        k.Box(new Vector3(-2.55f,0.95f,1.6f),new Vector3(0.06f,0.4f,0.7f));
        // wall planters
        foreach(var(x,z) in new[]{(2.45f,-2.45f),(-2.45f,-2.45f),(2.45f,2.45f)})
        {
            // Set is repeated inside the loop, so each pot is plaster whatever material the
            // previous pass's Bush call left selected. Only three corners get planters because the
            // changing screen takes the fourth.
            k.Set(Mat.Plaster,new Color(0.7f,0.45f,0.35f,1f));
            k.Cyl(new Vector3(x,0.04f,z),new Vector3(x,0.5f,z),0.22f,0.28f,10);
            Bush(k,r,new Vector3(x,0.85f,z),new Vector3(0.35f,0.45f,0.35f),new Color(0.28f,0.48f,0.24f,1f),18,0.4f);
        }
        Lantern(k,m,new Vector3(2.5f,1.2f,2.5f),new Color(1f,0.7f,0.45f,1f),true);
        // little timber frame over corner
        k.Set(Mat.Wood,DarkWood);
        // A 1.0-tall post under the front-right lantern at y=1.2.
        k.Box(new Vector3(2.5f,0.5f,2.5f),new Vector3(0.06f,1.0f,0.06f));
        PostSign(k,m,new Vector3(1.4f,0,2.7f),0,0.9f,0.5f,1.2f,new Color(0.2f,0.3f,0.32f,1f),
            Loc.N("{name}\nMax 6 adults\nMin 0 dignity"),0.0015f,White);
        // Smoke rises from the water's centre, 0.1 above the surface.
        m.Smoke=new Vector3(0,0.90f,0);
        m.Height=1.6f;
    }

    // ------------------------------------------------------------------ yoga
    static void YogaDeck(MeshKit k, StructModel m, Rng r)
    {
        // wide raised wooden deck
        k.Set(Mat.Wood,new Color(0.62f,0.48f,0.33f,1f));
        // The deck is 8.8 by 5.8, with its top at y=0.05.
        k.BoxMinMax(new Vector3(-4.4f,0,-2.9f),new Vector3(4.4f,0.05f,2.9f));
        // plank lines
        k.Set(Mat.Wood,new Color(0.5f,0.38f,0.26f,1f));
        // Twelve strips run from z=-2.75 to 2.75, 0.5 apart, each rising 0.002 above the deck top.
        for(int i=0;i<12;i++) k.Box(new Vector3(0,0.051f,-2.75f+i*0.5f),new Vector3(8.8f,0.002f,0.02f));
        // six mats, three across and two deep
        var mats=new[]{new Color(0.55f,0.35f,0.7f,1f),new Color(0.2f,0.6f,0.6f,1f),
            new Color(0.9f,0.5f,0.35f,1f),new Color(0.4f,0.65f,0.3f,1f),
            new Color(0.85f,0.4f,0.55f,1f),new Color(0.35f,0.45f,0.75f,1f)};
        // The outer loop runs over x and the inner over z, so mats[0] lands at (-3,-1.2) and
        // mats[1] at (-3,1.3). Six slots and six colors mean the modulo never wraps.
        int mi=0;
        foreach(float x in new[]{-3.0f,0,3.0f})
        foreach(float z in new[]{-1.2f,1.3f})
        { k.Set(Mat.Rubber,mats[mi++%mats.Length]); k.Box(new Vector3(x,0.06f,z),new Vector3(0.65f,0.012f,1.8f)); }
        // bamboo screen behind, ragged
        k.Set(Mat.Wood,new Color(0.72f,0.62f,0.38f,1f));
        // Poles step 0.18 from -4.3, giving 48 poles with the last at x≈4.16. sin(3x) varies their
        // tops by ±0.1 to make the ragged edge.
        for(float x=-4.3f;x<=4.31f;x+=0.18f)
            k.Cyl(new Vector3(x,0.05f,-2.85f),new Vector3(x,1.4f+MathF.Sin(x*3f)*0.1f,-2.85f),0.05f,0.05f,5);
        // gong frame
        k.Set(Mat.Wood,DarkWood);
        k.Box(new Vector3(3.6f,0.75f,-2.4f),new Vector3(0.08f,1.5f,0.08f));
        k.Box(new Vector3(4.3f,0.75f,-2.4f),new Vector3(0.08f,1.5f,0.08f));
        k.Box(new Vector3(3.95f,1.5f,-2.4f),new Vector3(0.8f,0.08f,0.08f));
        k.Set(Mat.Metal,new Color(0.75f,0.58f,0.25f,1f));
        // The gong is a disc 0.04 thick along z, hung at y 0.95 between the posts at x 3.6 and
        // 4.3.
        k.Cyl(new Vector3(3.95f,0.95f,-2.42f),new Vector3(3.95f,0.95f,-2.38f),0.3f,0.3f,16);
        // planters
        foreach(var(x,z) in new[]{(-4.1f,-2.4f),(-4.1f,2.6f),(4.1f,2.6f)})
        {
            // The gong frame takes the back-right corner, so planters go only in the other three.
            k.Set(Mat.Plaster,new Color(0.8f,0.78f,0.72f,1f));
            k.Cyl(new Vector3(x,0.05f,z),new Vector3(x,0.45f,z),0.2f,0.25f,10);
            Bush(k,r,new Vector3(x,0.8f,z),new Vector3(0.3f,0.45f,0.3f),new Color(0.3f,0.5f,0.25f,1f),16,0.4f);
        }
        // The sign is rotated a quarter turn to face along the deck's left edge.
        PostSign(k,m,new Vector3(-4.1f,0,0.1f),Mathf.Pi/2,0.9f,0.6f,1.3f,new Color(0.95f,0.92f,0.85f,1f),
            Loc.N("{name}\nBreathe in.\nBreathe out.\nRepeat until lunch."),0.0014f,new Color(0.3f,0.2f,0.3f,1f));
        m.Height=1.6f;
    }

    // ------------------------------------------------------------------ hammocks
    static void HammockGrove(MeshKit k, StructModel m, Rng r)
    {
        var cols=new[]{new Color(0.85f,0.35f,0.25f,1f),new Color(0.2f,0.55f,0.65f,1f),
                       new Color(0.95f,0.75f,0.25f,1f),new Color(0.45f,0.6f,0.3f,1f)};
        int ci=0;
        foreach(var(cx,cz) in new[]{(-1.5f,-1.6f),(1.5f,-1.6f),(-1.5f,1.4f),(1.5f,1.4f)})
        {
            // two posts
            float p1=cx-1.3f,p2=cx+1.3f;
            // Each hammock has its own pair of posts, 2.6 apart and centred on cx, so neighbouring
            // hammocks never share one.
            k.Set(Mat.Wood,DarkWood);
            k.Cyl(new Vector3(p1,0,cz),new Vector3(p1,1.6f,cz),0.07f,0.06f,7);
            k.Cyl(new Vector3(p2,0,cz),new Vector3(p2,1.6f,cz),0.07f,0.06f,7);
            // rope
            k.Set(Mat.Matte,new Color(0.75f,0.7f,0.58f,1f));
            // The ropes drop from 1.5 on each post to a point 0.35 inward at height 1.05, where
            // the cloth ends begin.
            k.Cyl(new Vector3(p1,1.5f,cz),new Vector3(p1+0.35f,1.05f,cz),0.012f,0.012f,4);
            k.Cyl(new Vector3(p2,1.5f,cz),new Vector3(p2-0.35f,1.05f,cz),0.012f,0.012f,4);
            // Each hammock is striped in its own color and the next one, and the fourth wraps back
            // to cols[0].
            var col=cols[ci%cols.Length];
            var col2=cols[(ci+1)%cols.Length];
            ci++;
            // hammock body: a draped quad strip, 10 segments of a sagging curve
            for(int i=0;i<10;i++)
            {
                float t0=i/10f,t1=(i+1)/10f;
                // The cloth spans p2-p1-0.7 = 1.9 between the rope ends. At t=0.5 this puts x at
                // cx, sag at 1.05-0.45=0.6 and half-width at 0.45. At both ends sag is 1.05 and
                // half-width 0.15, which meets the ropes.
                float x0=p1+0.35f+t0*(p2-p1-0.7f),x1=p1+0.35f+t1*(p2-p1-0.7f);
                float sag0=1.05f-MathF.Sin(t0*Mathf.Pi)*0.45f,sag1=1.05f-MathF.Sin(t1*Mathf.Pi)*0.45f;
                float wdt0=0.15f+MathF.Sin(t0*Mathf.Pi)*0.3f,wdt1=0.15f+MathF.Sin(t1*Mathf.Pi)*0.3f;
                // Even and odd segments alternate colors to make stripes.
                k.Set(Mat.Cloth,(i%2==0)?col:col2);
                k.Quad2(new Vector3(x0,sag0,cz-wdt0),new Vector3(x1,sag1,cz-wdt1),
                        new Vector3(x1,sag1,cz+wdt1),new Vector3(x0,sag0,cz+wdt0));
            }
        }
        // central fire lantern
        k.Set(Mat.Wood,MidWood);
        // The lantern base sits at z=-0.1, midway between the hammock rows at -1.6 and 1.4.
        k.Cyl(new Vector3(0,0,-0.1f),new Vector3(0,0.5f,-0.1f),0.22f,0.22f,10);
        k.Set(Mat.Glass,new Color(0.95f,0.6f,0.2f,1f));
        k.Cyl(new Vector3(0.05f,0.5f,-0.1f),new Vector3(0.05f,0.68f,-0.1f),0.04f,0.045f,8);
        // The two bushes fill opposite corners.
        Bush(k,r,new Vector3(-2.5f,0.6f,2.5f),new Vector3(0.45f,0.55f,0.45f),new Color(0.3f,0.5f,0.24f,1f),22,0.45f);
        Bush(k,r,new Vector3(2.5f,0.6f,-2.6f),new Vector3(0.45f,0.55f,0.45f),new Color(0.32f,0.52f,0.26f,1f),22,0.45f);
        PostSign(k,m,new Vector3(0,0,2.7f),0,0.9f,0.45f,1.1f,new Color(0.35f,0.25f,0.15f,1f),
            Loc.N("{name}\nSwing responsibly."),0.0015f,new Color(0.98f,0.92f,0.75f,1f));
        m.Height=1.8f;
    }

    // ------------------------------------------------------------------ mini golf
    static void MiniGolf(MeshKit k, StructModel m, Rng r)
    {
        // two lanes of turf with kerbs
        Color turf=new(0.22f,0.55f,0.28f,1f), kerb=new(0.55f,0.4f,0.25f,1f);
        // colorI runs across both lanes, so the eight flags cycle through Bright twice and each
        // lane repeats colors 0 to 3 in the same order.
        int colorI=0;
        // Each lane is 3.6 deep, and a 1.2 aisle separates them between z -0.7 and 0.5.
        foreach(var(zA,zB) in new[]{(-4.3f,-0.7f),(0.5f,4.1f)})
        {
            // four holes per lane
            foreach(float hx in new[]{-4.5f,-1.5f,1.5f,4.5f})
            {
                k.Set(Mat.Cloth,turf);
                k.BoxMinMax(new Vector3(hx-0.7f,0,zA),new Vector3(hx+0.7f,0.06f,zB));
                k.Set(Mat.Wood,kerb);
                // The end kerbs span the full 1.6 width and cover the corners. The side kerbs fit
                // between them.
                k.BoxMinMax(new Vector3(hx-0.8f,0,zA-0.1f),new Vector3(hx+0.8f,0.15f,zA));
                k.BoxMinMax(new Vector3(hx-0.8f,0,zB),new Vector3(hx+0.8f,0.15f,zB+0.1f));
                k.BoxMinMax(new Vector3(hx-0.8f,0,zA),new Vector3(hx-0.7f,0.15f,zB));
                k.BoxMinMax(new Vector3(hx+0.7f,0,zA),new Vector3(hx+0.8f,0.15f,zB));
                // cup at one end, ball at the other
                bool upper=zA<0;
                // In the back lane the cup sits near the back end, and in the front lane near the
                // front end. The tees therefore both face the central aisle, for example back-lane
                // cup at z -3.85 and ball at -1.1.
                float cupZ=upper?zA+0.45f:zB-0.45f;
                float ballZ=upper?zB-0.40f:zA+0.4f;
                k.Set(Mat.Matte,new Color(0.05f,0.05f,0.05f,1f));
                k.Disc(new Vector3(hx+0.2f,0.065f,cupZ),0.07f,Vector3.Up,10);
                // flag
                k.Set(Mat.Metal,White);
                k.Cyl(new Vector3(hx+0.2f,0.06f,cupZ),new Vector3(hx+0.2f,0.85f,cupZ),0.012f,0.012f,4);
                k.Set(Mat.Canvas,Bright[colorI%4]);
                // The same three points are given in opposite order with opposite normals, so the
                // flag has a face on each side.
                k.TriO(new Vector3(hx+0.2f,0.85f,cupZ),new Vector3(hx+0.2f,0.65f,cupZ),new Vector3(hx+0.5f,0.75f,cupZ),Vector3.Back);
                k.TriO(new Vector3(hx+0.2f,0.85f,cupZ),new Vector3(hx+0.5f,0.75f,cupZ),new Vector3(hx+0.2f,0.65f,cupZ),Vector3.Forward);
                k.Set(Mat.Rubber,new Color(0.15f,0.35f,0.2f,1f));
                k.Box(new Vector3(hx,0.065f,ballZ),new Vector3(0.5f,0.01f,0.4f));
                colorI++;
            }
        }
        // windmill obstacle in hole 2 lane
        var cp=new Vector3(1.5f,0.06f,-2.6f);
        // The windmill stands on the third hole of the back lane (x=1.5), near the lane's middle
        // depth.
        k.Set(Mat.Paint,new Color(0.92f,0.9f,0.84f,1f));
        // The tower tapers from radius 0.38 to 0.30 over 1.2, then narrows to 0.22 under the cone
        // roof that spans 1.25 to 1.6.
        k.Lathe(cp,new[]{new Vector2(0.38f,0),new Vector2(0.30f,1.2f),new Vector2(0.22f,1.25f)},8,false,true);
        k.Set(Mat.Roof,new Color(0.55f,0.25f,0.18f,1f));
        k.Cyl(cp+Vector3.Up*1.25f,cp+Vector3.Up*1.6f,0.3f,0.02f,8);
        k.Set(Mat.Wood,new Color(0.85f,0.8f,0.72f,1f));
        // The blade hub sits 1.1 up and 0.35 in front of the tower.
        var cap=cp+new Vector3(0,1.1f,0.35f);
        for(int i=0;i<4;i++)
        {
            // Four blades 90° apart, turned 0.4 rad, reach 0.85 in the XY plane so they face the
            // front.
            float a=i*Mathf.Pi/2+0.4f;
            var tip=cap+new Vector3(MathF.Cos(a),MathF.Sin(a),0)*0.85f;
            k.Beam(cap,tip,0.12f,0.02f);
        }
        // loop-the-loop track in hole 3
        k.Set(Mat.Paint,new Color(0.85f,0.15f,0.15f,1f));
        // Because the torus axis is Back, the loop stands upright across the second front-lane
        // hole. Its 0.45 radius and 0.06 tube bring its bottom to about y=-0.01.
        k.Torus(new Vector3(-1.5f,0.5f,2.3f),Vector3.Back,0.45f,0.06f,16,6);
        // putting gate with two turrets
        k.Set(Mat.Plaster,new Color(0.7f,0.68f,0.62f,1f));
        var gp=new Vector3(4.5f,0.06f,2.0f);
        k.Box(gp+new Vector3(0,0.3f,0),new Vector3(1.2f,0.6f,0.4f));
        foreach(float ex in new[]{-0.5f,0.5f})
        {
            // Set switches to roof for the cap and back to plaster, so the second turret body is
            // plaster again.
            k.Cyl(gp+new Vector3(ex,0,0),gp+new Vector3(ex,0.85f,0),0.18f,0.18f,8);
            k.Set(Mat.Roof,new Color(0.3f,0.35f,0.6f,1f));
            k.Cyl(gp+new Vector3(ex,0.85f,0),gp+new Vector3(ex,1.15f,0),0.22f,0.01f,8);
            k.Set(Mat.Plaster,new Color(0.7f,0.68f,0.62f,1f));
        }
        k.Set(Mat.Matte,new Color(0.05f,0.05f,0.05f,1f));
        // The dark opening is placed 0.21 forward, just proud of the gate's front face at 0.2.
        k.Box(gp+new Vector3(0,0.15f,0.21f),new Vector3(0.3f,0.3f,0.01f));
        // little arched bridge
        k.Set(Mat.Wood,MidWood);
        // Boxes up to Pop are positioned relative to this origin on the back-left hole. Pop must
        // follow to restore the frame for later parts.
        k.Push(new Vector3(-4.5f,0.06f,-2.3f),0);
        for(int i=0;i<7;i++)
        {
            // Seven slats span z -0.6 to 0.6, 0.2 apart, so their 0.17 depth leaves 0.03 gaps.
            // Heights follow sin(πt)·0.3, peaking at 0.3 mid-span.
            float t=i/6f;
            k.Box(new Vector3(0,MathF.Sin(t*Mathf.Pi)*0.3f,-0.6f+t*1.2f),new Vector3(1.3f,0.05f,0.17f));
        }
        k.Pop();
        // club rack with four clubs
        k.Set(Mat.Wood,DarkWood);
        k.Box(new Vector3(-5.6f,0.5f,4.2f),new Vector3(0.6f,1.0f,0.15f));
        k.Set(Mat.Metal,new Color(0.75f,0.75f,0.78f,1f));
        // Four shafts at x -5.8 to -5.41 stand just in front of the rack board, whose face is at
        // z≈4.275.
        for(int i=0;i<4;i++)
            k.Cyl(new Vector3(-5.8f+i*0.13f,0.1f,4.32f),new Vector3(-5.8f+i*0.13f,0.95f,4.32f),0.012f,0.012f,4);
        // The sign is turned -0.3 rad to face partly inward from the front-right corner.
        PostSign(k,m,new Vector3(5.4f,0,4.25f),-0.3f,1.2f,0.6f,1.5f,new Color(0.18f,0.4f,0.22f,1f),
            Loc.N("{name}\nHOLE 6 IS NOT\nIMPOSSIBLE.\n(it is)"),0.0018f,White);
        m.Height=1.8f;
    }
}
