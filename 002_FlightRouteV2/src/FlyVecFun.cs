/*
 * Static geometry helpers that plan routes for aircraft, one per index, each flying from start
 * point aVecs[i] to end point bVecs[i]. ContactABOut pairs starts with ends using a greedy
 * centroid-distance rule, then permutes groups of conflicting routes to lower the conflict count.
 * CollisionLayer shifts conflicting routes across the formation plane. ABypassB inserts one
 * waypoint per route, and then three. All three use the same two-stage pair test:
 * NearestSquareOfLine measures how close two paths come, and MinDistanceSquareOfLine measures how
 * close two aircraft come when both fly their segments in step. Status text goes out through the
 * SomeCalculateWay callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace FlightRouteV2
{
    /// <summary>
    /// No static fields are kept, so each method works only on its arguments, apart from the Random
    /// instances created inside a call.
    /// </summary>
    public static class FlyVecFun
    {

        /// <summary>
        /// Callback that CollisionLayer and ABypassB use to report status and progress text.
        /// </summary>
        public delegate void SomeCalculateWay(string str);
        /// <summary>
        /// Copies an ArrayList into a Vector3 array in enumeration order; the foreach casts each
        /// element, so an element that is not a Vector3 throws InvalidCastException.
        /// </summary>
        public static Vector3[] ArrToVec(ArrayList arr)
        {
            int m = arr.Count;
            Vector3[] vecArr = new Vector3[m];

            int i = 0;
            foreach (Vector3 v in arr)
            {
                vecArr[i] = v;
                i++;
            }
            return vecArr;
        }
        /// <summary>
        /// Sorts arr in place and returns its last (largest) or first (smallest) element, so the
        /// caller's array is left sorted; an empty array throws IndexOutOfRangeException.
        /// GetPosCenter passes only its own scratch arrays, so the reordering stays inside it.
        /// </summary>
        private static double GetMaxOrMin(double[] arr, bool isMax = true)
        {
            Array.Sort(arr);
            if (isMax)
                return arr[arr.Length - 1];
            else
                return arr[0];
        }
        /// <summary>
        /// Returns the position of the largest or smallest value without reordering arr: a copy of
        /// the values is sorted as keys together with the index array 0..n-1, so each index moves
        /// with its value. Example: arr {5, 2, 9} sorts to {2, 5, 9} with indices {1, 0, 2}, giving
        /// 2 for max and 1 for min. Array.Sort is not stable, so among equal values any of their
        /// indices may come back.
        /// </summary>
        private static int GetIndexOfMaxOrMin(double[] arr, bool isMax = true)
        {
            int[] indices = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                indices[i] = i;
            }

            // 根据arr的副本进行排序，并同时排序indices以保持原始索引
            Array.Sort(arr.ToArray(), indices);

            return isMax ? indices[arr.Length - 1] : indices[0];

        }

        /// <summary>
        /// Finds every index that holds the smallest value in one pass and returns one of them at
        /// random, so ties are broken unpredictably. Example: {3, 1, 4, 1} records indices 1 and 3,
        /// and either may be returned. A new Random is created on each call.
        /// </summary>
        private static int GetRandomMinIndex(List<int> list)
        {
            if (list == null || list.Count == 0)
            {
                throw new ArgumentException("列表不能为 null 或为空");
            }

            // 找到最小值
            int min = int.MaxValue;
            List<int> indices = new List<int>();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] < min)
                {
                    min = list[i];
                    indices.Clear(); // 发现新的最小值，清空之前记录的索引
                    indices.Add(i); // 添加当前最小值的索引
                }
                else if (list[i] == min)
                {
                    indices.Add(i); // 记录当前最小值的索引
                }
            }

            if (indices.Count == 0)
            {
                throw new InvalidOperationException("列表中没有找到最小值");
            }

            // 随机选择一个最小值的索引
            Random rand = new Random();
            return indices[rand.Next(indices.Count)];
        }

        /// <summary>
        /// Collects the two ends of every pair into one flat list in order of appearance. An end is
        /// appended when IndexOf returns less than 1, which covers both absent (-1) and found in
        /// the first slot (0).
        /// </summary>
        private static ArrayList TwoArrToArr(ArrayList twoArr)
        {
            ArrayList resArr = new ArrayList();

            foreach (var item in twoArr)
            {
                int OneTest = resArr.IndexOf(((int[])item)[0]);
                if (OneTest < 1)
                    resArr.Add(((int[])item)[0]);

                int TwoTest = resArr.IndexOf(((int[])item)[1]);
                if (TwoTest < 1)
                    resArr.Add(((int[])item)[1]);
            }

            return resArr;
        }

        /// <summary>
        /// Same flattening as the ArrayList overload, for typed pairs.
        /// </summary>
        private static List<int> TwoArrToArr(List<int[]> twoArr)
        {
            List<int> resArr = new List<int>();

            foreach (var item in twoArr)
            {
                int OneTest = resArr.IndexOf(item[0]);
                if (OneTest < 1)
                    resArr.Add(item[0]);

                int TwoTest = resArr.IndexOf(item[1]);
                if (TwoTest < 1)
                    resArr.Add(item[1]);
            }

            return resArr;
        }
        /// <summary>
        /// Treats each pair as an undirected edge and splits the nodes into connected groups, so
        /// pairs chained through a shared node, such as {1,4} and {4,7}, land in one group {1,4,7}.
        /// Each node appears in exactly one group, and an empty input gives an empty list.
        /// </summary>
        private static List<List<int>> FindConnected(List<int[]> arr)
        {
            // 初始化邻接表
            Dictionary<int, List<int>> graph = new Dictionary<int, List<int>>();
            Dictionary<int, bool> visited = new Dictionary<int, bool>();
            List<List<int>> connectedList = new List<List<int>>();


            // 第一步：收集所有唯一的节点
            foreach (var edge in arr)
            {
                // Every endpoint is registered before any edge is added, so the next loop can
                // index the adjacency lists directly.
                foreach (var node in edge)
                {
                    if (!graph.ContainsKey(node))
                    {
                        graph[node] = new List<int>();
                        visited[node] = false; // 初始化为未访问
                    }
                }
            }

            // 第二步：构建无向图
            foreach (var edge in arr)
            {
                // A pair that appears twice in arr adds the neighbour twice; the visited check in
                // DFS keeps that node from being entered a second time.
                graph[edge[0]].Add(edge[1]);
                graph[edge[1]].Add(edge[0]);
            }

            // 遍历所有节点，找到连通的部分
            foreach (int node in graph.Keys)
            {
                // Every node not reached by an earlier search starts a new group.
                if (!visited[node])
                {
                    List<int> connected = new List<int>();
                    // 使用深度优先搜索（DFS）来找到所有连通的节点
                    DFS(node, connected, graph, visited);
                    connectedList.Add(connected); // 将连通的节点集合添加到结果列表
                }
            }

            return connectedList;
        }
        /// <summary>
        /// Recursive depth-first walk that marks each node it reaches and appends it to connected;
        /// the recursion can go as deep as the size of the group.
        /// </summary>
        private static void DFS(int node, List<int> connected, Dictionary<int, List<int>> graph, Dictionary<int, bool> visited)
        {
            visited[node] = true; // 标记节点为已访问
            connected.Add(node); // 将节点添加到连通节点集合

            // 遍历所有与当前节点相连的节点
            foreach (var neighbor in graph[node])
            {
                if (!visited[neighbor])
                {
                    DFS(neighbor, connected, graph, visited); // 递归访问相连节点
                }
            }
        }
        /// <summary>
        /// Returns all n! orderings of array. Elements are swapped during generation but swapped
        /// back, so the list is unchanged afterwards. The first result is always the input order,
        /// because each level first swaps an element with itself. An empty list gives no results,
        /// and a single element gives one.
        /// </summary>
        private static List<List<int>> Permutations(List<int> array)
        {
            // 存储所有排列的列表
            List<List<int>> result = new List<List<int>>();

            // 使用递归生成排列
            GeneratePermutations(array, 0, array.Count - 1, result);

            return result;
        }
        /// <summary>
        /// Fixes positions one at a time: for each candidate i it swaps i into start, recurses on
        /// start+1, then swaps back. Example: [4, 9] yields [4, 9] and then [9, 4]. A copy is
        /// stored at each leaf because array keeps changing.
        /// </summary>
        private static void GeneratePermutations(List<int> array, int start, int end, List<List<int>> result)
        {
            if (start == end)
            {
                // 当start等于end时，当前array就是一个排列
                result.Add(new List<int>(array));
            }
            else
            {
                for (int i = start; i <= end; i++)
                {
                    // 交换start位置和i位置的元素
                    var temp = array[start];
                    array[start] = array[i];
                    array[i] = temp;

                    // 递归生成剩余部分的排列
                    GeneratePermutations(array, start + 1, end, result);

                    // 恢复交换（回溯）
                    temp = array[start];
                    array[start] = array[i];
                    array[i] = temp;
                }
            }
        }
        /// <summary>
        /// Builds an end array reordered by the pairs {aIndex, bIndex}: slot aIndex receives
        /// bVecs[bIndex], so afterwards newBVecs[i] is the end assigned to start i. Slots that no
        /// pair names keep the default Vector3 value.
        /// </summary>
        private static Vector3[] CreateNewBVecs(Vector3[] bVecs, List<int[]> match)
        {
            Vector3[] newBVecs = new Vector3[bVecs.Length];
            foreach (int[] item in match)
            {
                newBVecs[item[0]] = bVecs[item[1]];
            }
            return newBVecs;
        }

        /// <summary>
        /// Draws min(n/4, 100) groups of four points at random. A point is removed once drawn, so
        /// no point appears in two groups. Example: 10 points give 2 groups and leave 2 points
        /// unused; fewer than 4 points give an empty list.
        /// </summary>
        private static List<Vector3[]> RandomSel4Vec(Vector3[] vecs)
        {
            List<Vector3[]> res = new List<Vector3[]>();
            int vecCount = vecs.Length;
            if (vecCount < 4)
            {
                return res;
            }

            int count = Math.Min(vecCount / 4, 100);
            List<Vector3> vecList = vecs.ToList();
            Random random = new Random();

            for (int i = 0; i < count; i++)
            {
                List<Vector3> sampledVecs = new List<Vector3>();
                for (int j = 0; j < 4; j++)
                {
                    int index = random.Next(vecList.Count);
                    sampledVecs.Add(vecList[index]);
                    vecList.RemoveAt(index);
                }
                res.Add(sampledVecs.ToArray());
            }

            return res;
        }

        /// <summary>
        /// Linear interpolation from aVec toward bVec: 0 gives aVec, 1 gives bVec, 0.5 gives the
        /// midpoint, and values outside 0..1 extend past the ends.
        /// </summary>
        private static Vector3 SetMiddleVec(Vector3 aVec, Vector3 bVec, double middlePos = 0.5)
        {
            return (bVec - aVec) * middlePos + aVec;
        }
        /// <summary>
        /// Euclidean distance; callers that only compare distances use GageLengthSquare and skip
        /// the square root.
        /// </summary>
        private static double GageLength(Vector3 v1, Vector3 v2)
        {
            return Math.Sqrt(GageLengthSquare(v1, v2));
        }
        private static double GageLengthSquare(Vector3 v1, Vector3 v2)
        {
            return Math.Pow(v1.X - v2.X, 2) + Math.Pow(v1.Y - v2.Y, 2) + Math.Pow(v1.Z - v2.Z, 2);
        }
        private static double DotPro(Vector3 v1, Vector3 v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        }
        /// <summary>
        /// Right-handed cross product: it is perpendicular to both inputs, its length is
        /// |v1||v2|sinθ, and it is zero for parallel inputs.
        /// </summary>
        private static Vector3 CrossPro(Vector3 v1, Vector3 v2)
        {
            double a = v1.Y * v2.Z - v1.Z * v2.Y;
            double b = v1.Z * v2.X - v1.X * v2.Z;
            double c = v1.X * v2.Y - v1.Y * v2.X;
            return new Vector3(a, b, c);
        }
        public static bool IsVecsOnPlane(Vector3 vec1, Vector3 vec2, Vector3 vec3, Vector3 vec4)
        {
            // The test divides the triple product by the length of the vec21 x vec31 cross
            // product, so the result is the distance of vec4 from the plane through the first
            // three points; a 0.1 tolerance applies to that distance. If the first three points
            // are collinear the magnitude is zero, and any fourth point lies on a plane with them.
            Vector3 vec21 = vec2 - vec1, vec31 = vec3 - vec1, vec41 = vec4 - vec1;
            Vector3 crossPro = CrossPro(vec21, vec31);
            double crossProDotVec41 = DotPro(crossPro, vec41) / crossPro.GetMag();

            // The tolerance uses the same length units as the points.
            double maxDiffer = 0.1;
            return crossPro.GetMag() == 0 || Math.Abs(crossProDotVec41) < maxDiffer;
        }

        /// <summary>
        /// Takes the steps vec1→vec2, vec2→vec3 and vec3→vec4, and calls the four points collinear
        /// when each neighbouring pair of steps has a cross product below 0.1. That magnitude is
        /// |u||v|sinθ, so the allowed angle shrinks as the steps get longer, and a zero-length step
        /// always passes.
        /// </summary>
        private static bool IsVecsOnLine(Vector3 vec1, Vector3 vec2, Vector3 vec3, Vector3 vec4)
        {
            Vector3 v1 = new Vector3(vec2.X - vec1.X, vec2.Y - vec1.Y, vec2.Z - vec1.Z);
            Vector3 v2 = new Vector3(vec3.X - vec2.X, vec3.Y - vec2.Y, vec3.Z - vec2.Z);
            Vector3 v3 = new Vector3(vec4.X - vec3.X, vec4.Y - vec3.Y, vec4.Z - vec3.Z);

            bool Is12 = CrossPro(v1, v2).GetMag() < 0.1;
            bool Is13 = CrossPro(v2, v3).GetMag() < 0.1;
            return Is12 && Is13;
        }
        /// <summary>
        /// Exact comparison of each component with zero, with no tolerance.
        /// </summary>
        private static bool IsZero(this Vector3 vector)
        {
            return vector.X == 0 && vector.Y == 0 && vector.Z == 0;
        }

        /// <summary>
        /// Squared shortest distance between the segments a1→a2 and b1→b2, taken as fixed paths
        /// with no timing. With u = a2−a1, v = b2−b1 and w = a1−b1, it finds parameters s on A and
        /// t on B in 0..1 that minimise |w + s·u − t·v|. Each parameter is kept as a numerator and
        /// a denominator (sN/sC, tN/tC), so clamping can replace either part.
        /// </summary>
        private static double NearestSquareOfLine(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
        {
            // A segment whose ends coincide gets its end shifted by 1, so that the end no longer
            // equals the start.
            if (a1 == a2)
                a2 += 1;
            if (b1 == b2)
                b2 += 1;
            // 计算线段A和线段B的方向向量
            double aTimeX =a2.X - a1.X,aTimeY = a2.Y - a1.Y,aTimeZ = a2.Z - a1.Z,bTimeX =b2.X - b1.X,bTimeY =b2.Y - b1.Y,bTimeZ = b2.Z - b1.Z;
            double a1b1X = a1.X - b1.X, a1b1Y = a1.Y - b1.Y, a1b1Z = a1.Z - b1.Z;
            // In terms of u, v and w: aTimeQ = u·u, aTimeBTime = u·v, bTimeQ = v·v, aTimeA1B1 =
            // u·w, bTimeA1B1 = v·w.
            double aTimeQ = aTimeX * aTimeX + aTimeY * aTimeY + aTimeZ * aTimeZ;
            double aTimeBTime = aTimeX * bTimeX + aTimeY * bTimeY + aTimeZ * bTimeZ;
            double bTimeQ = bTimeX * bTimeX + bTimeY * bTimeY + bTimeZ * bTimeZ;
            double aTimeA1B1 = aTimeX * a1b1X + aTimeY * a1b1Y + aTimeZ * a1b1Z;
            double bTimeA1B1 = bTimeX * a1b1X + bTimeY * a1b1Y + bTimeZ * a1b1Z;
            // inputD = |u|²|v|² − (u·v)², which is zero exactly when the segments are parallel.
            double inputD = aTimeQ * bTimeQ - (aTimeBTime * aTimeBTime);
            double sC = inputD, tC = inputD;
            double sN = 0.0, tN = 0.0;
            // Parallel segments have no single closest pair, so s is fixed at 0 and t is solved
            // for the point a1 alone.
            if (IsEqual(inputD, 0))
            {
                sN = 0.0;
                sC = 1.0;
                tN = bTimeA1B1;
                tC = bTimeQ;
            }
            else
            {
                // This is the unclamped solution for two infinite lines. If s falls below 0 or
                // above 1, it is pinned to that end of A and t is recomputed for that end point.
                // Example: A (0,0,0)→(10,0,0) and B (5,3,0)→(5,3,10) give sN = 5000, sC = 10000
                // and tN = 0, so sI = 0.5, tI = 0 and the result is 9.
                sN = aTimeBTime * bTimeA1B1 - bTimeQ * aTimeA1B1;
                tN = aTimeQ * bTimeA1B1 - aTimeBTime * aTimeA1B1;
                if (sN < 0)
                {
                    sN = 0;
                    tN = bTimeA1B1;
                    tC = bTimeQ;
                }
                else if (sN > sC)
                {
                    sN = sC;
                    tN = bTimeA1B1 + aTimeBTime;
                    tC = bTimeQ;
                }

            }
            // If t lands outside 0..1, it is pinned to the nearer end of B and s is solved again
            // for that end point: −u·w / u·u at b1, or (u·v − u·w) / u·u at b2. That s is then
            // pinned to 0..1 as well.
            if (tN < 0)
            {
                tN = 0;
                if (-aTimeA1B1 < 0)
                    sN = 0;
                else if (-aTimeA1B1 > aTimeQ)
                    sN = sC;
                else
                {
                    sN = -aTimeA1B1;
                    sC = aTimeQ;
                }
            }
            else if (tN > tC)
            {
                tN = tC;
                if (-aTimeA1B1 + aTimeBTime < 0)
                    sN = 0;
                else if (-aTimeA1B1 + aTimeBTime > aTimeQ)
                    sN = sC;
                else
                {
                    sN = -aTimeA1B1 + aTimeBTime;
                    sC = aTimeQ;
                }
            }
            double sI = 0.0, tI = 0.0;
            // A numerator within 1e-7 of zero gives parameter 0 without dividing, so the
            // denominator is not used in that case.
            if (IsEqual(sN, 0))
                sI = 0;
            else
                sI = sN / sC;
            if (IsEqual(tN, 0))
                tI = 0;
            else
                tI = tN / tC;
            // Vector from the closest point on B to the closest point on A, w + sI·u − tI·v; its
            // squared length is the result.
            double cA1B1X = a1b1X + (sI * aTimeX) - (tI * bTimeX), cA1B1Y = a1b1Y + (sI * aTimeY) - (tI * bTimeY), cA1B1Z = a1b1Z + (sI * aTimeZ) - (tI * bTimeZ);
            return cA1B1X * cA1B1X + cA1B1Y * cA1B1Y + cA1B1Z * cA1B1Z;
        }
        /// <summary>
        /// Absolute tolerance of 1e-7, independent of the size of the values compared.
        /// </summary>
        private static bool IsEqual(double x, double y)
        {
            if (Math.Abs(x - y) < 0.0000001)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Squared closest approach when both aircraft move in step: A is at a1 + t·(a2−a1) and B
        /// at b1 + t·(b2−b1) for the same t in 0..1. Their difference is w + t·d, whose squared
        /// length is least at t = −(w·d)/(d·d), clamped to 0..1. Example: A (0,0,0)→(10,0,0) and B
        /// (10,0,0)→(0,0,0) give w = (10,0,0), d = (−20,0,0), t = 0.5 and a result of 0, a meeting
        /// halfway.
        /// </summary>
        private static double MinDistanceSquareOfLine(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
        {
            Vector3 w = b1 - a1;
            Vector3 d = b2 - b1 - (a2 - a1); // 两条线段的方向向量差

            double denominator = DotPro(d, d);
            double t;

            // d·d is zero when both aircraft move by the same vector; their separation then never
            // changes, and t = 0 gives that constant |w|².
            if (denominator != 0.0)
            {
                t = Math.Max(0.0, Math.Min(1.0, -DotPro(w, d) / denominator));
            }
            else
            {
                t = 0.0;
            }

            // 最短距离根据 t 计算得到
            return (w + d * t).GetMagSquared();
        }

        /// <summary>
        /// Centre of the points. With isCentroid it is the mean of all coordinates; otherwise it is
        /// the midpoint of the bounding box on each axis. Example: x values 0, 0 and 9 give a mean
        /// of 3 but a box centre of 4.5. An empty array gives NaN components in the mean branch
        /// (0/0) and throws in the box branch.
        /// </summary>
        public static Vector3 GetPosCenter(Vector3[] pos, bool isCentroid = true)
        {
            int count = pos.Length;
            //重心法
            if (isCentroid)
            {
                double x = 0, y = 0, z = 0;
                foreach (Vector3 item in pos)
                {
                    x += item.X;
                    y += item.Y;
                    z += item.Z;
                }
                x /= count; y /= count; z /= count;
                return new Vector3(x, y, z);
            }
            //检索最大最小法
            else
            {
                double[] x = new double[count];
                double[] y = new double[count];
                double[] z = new double[count];
                int i = 0;
                foreach (Vector3 item in pos)
                {
                    x[i] = item.X;
                    y[i] = item.Y;
                    z[i] = item.Z;
                    i++;
                }
                double xPos = (GetMaxOrMin(x, true) + GetMaxOrMin(x, false)) * 0.5;
                double yPos = (GetMaxOrMin(y, true) + GetMaxOrMin(y, false)) * 0.5;
                double zPos = (GetMaxOrMin(z, true) + GetMaxOrMin(z, false)) * 0.5;
                return new Vector3(xPos, yPos, zPos);
            }
        }

        /// <summary>
        /// List overload with the same two methods; ContactABOut uses it on the combined start and
        /// end points.
        /// </summary>
        private static Vector3 GetPosCenter(List<Vector3> pos, bool isCentroid = true)
        {
            int count = pos.Count;
            //重心法
            if (isCentroid)
            {
                double x = 0, y = 0, z = 0;
                foreach (Vector3 item in pos)
                {
                    x += item.X;
                    y += item.Y;
                    z += item.Z;
                }
                x /= count; y /= count; z /= count;
                return new Vector3(x, y, z);
            }
            //检索最大最小法
            else
            {
                double[] x = new double[count];
                double[] y = new double[count];
                double[] z = new double[count];
                int i = 0;
                foreach (Vector3 item in pos)
                {
                    x[i] = item.X;
                    y[i] = item.Y;
                    z[i] = item.Z;
                    i++;
                }
                double xPos = (GetMaxOrMin(x, true) + GetMaxOrMin(x, false)) * 0.5;
                double yPos = (GetMaxOrMin(y, true) + GetMaxOrMin(y, false)) * 0.5;
                double zPos = (GetMaxOrMin(z, true) + GetMaxOrMin(z, false)) * 0.5;
                return new Vector3(xPos, yPos, zPos);
            }
        }
        /// <summary>
        /// Returns the extent max − min of the points along X, Y and Z, in that order; an empty
        /// array makes Max throw InvalidOperationException.
        /// </summary>
        public static double[] GetVecsWithHighLength(Vector3[] pos)
        {

            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            foreach (Vector3 item in pos)
            {
                x.Add(item.X);
                y.Add(item.Y);
                z.Add(item.Z);
            }
            return new double[3] { (x.Max() - x.Min()), (y.Max() - y.Min()), (z.Max() - z.Min()) };
        }
        /// <summary>
        /// Lists every pair {i, j} with i &lt; j whose routes aVecs[k]→bVecs[k] conflict. The two
        /// paths must come within lineDistanceSquare of each other, and only then is the second
        /// test made: the two aircraft flying in step must come within spaceBetweenSquare. The
        /// number of pairs is the conflict score that ContactABOut minimises; n routes give
        /// n(n−1)/2 tests.
        /// </summary>
        private static List<int[]> AirImitation(Vector3[] aVecs, Vector3[] bVecs,
            double lineDistanceSquare = 36100, double spaceBetweenSquare = 650000)
        {
            List<int[]> matchingList = new List<int[]>();
            int m = aVecs.Length;
            for (int i = 0; i < m; i++)
            {
                // n is the offset past i, so j = i + 1 + n visits each later index once.
                for (int n = 0; i + 1 + n < m; n++)
                {
                    double minDistanceSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + n], bVecs[i + 1 + n]);
                    if (minDistanceSquare < lineDistanceSquare)
                    {
                        double realDistanceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + n], bVecs[i + 1 + n]);
                        if (realDistanceSquare < spaceBetweenSquare)
                        {
                            matchingList.Add(new int[] { i, i + 1 + n });
                        }
                    }
                }
            }
            return matchingList;
        }
        /// <summary>
        /// Same test as the array overload, for lists.
        /// </summary>
        private static List<int[]> AirImitation(List<Vector3> aVecs, List<Vector3> bVecs,
            double lineDistanceSquare = 36100, double spaceBetweenSquare = 650000)
        {
            List<int[]> matchingList = new List<int[]>();
            int m = aVecs.Count;
            for (int i = 0; i < m; i++)
            {
                for (int n = 0; i + 1 + n < m; n++)
                {
                    double minDistanceSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + n], bVecs[i + 1 + n]);
                    if (minDistanceSquare < lineDistanceSquare)
                    {
                        double realDistanceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + n], bVecs[i + 1 + n]);
                        if (realDistanceSquare < spaceBetweenSquare)
                        {
                            matchingList.Add(new int[] { i, i + 1 + n });
                        }
                    }
                }
            }
            return matchingList;
        }
        /// <summary>
        /// Reports whether route onlyPlaneId conflicts with any other route. It uses the same
        /// two-stage test as AirImitation, but with a smaller default in-step limit (250000 instead
        /// of 650000), and it returns at the first conflict. onlyPlaneId must be a valid index, and
        /// bVecs must be at least as long as aVecs.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, Vector3[] aVecs, Vector3[] bVecs, double lineDistanceSquare = 36100, double spaceBetweenSquare = 250000)
        {
            for (int i = 0; i < aVecs.Length; i++)
            {
                if (onlyPlaneId == i)
                    continue;
                double minDistanceSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                if (minDistanceSquare < lineDistanceSquare)//射线判定空域
                {
                    double realDistanceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                    if (realDistanceSquare < spaceBetweenSquare)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same check for two lists; ABypassB uses it on its growing lists of placed points.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, List<Vector3> aVecs, List<Vector3> bVecs, double lineDistanceSquare = 36100, double spaceBetweenSquare = 250000)
        {
            for (int i = 0; i < aVecs.Count; i++)
            {
                if (onlyPlaneId == i)
                    continue;
                double minDistanceSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                if (minDistanceSquare < lineDistanceSquare)//射线判定空域
                {
                    double realDistanceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                    if (realDistanceSquare < spaceBetweenSquare)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same check with array starts and list ends, as ABypassB uses for start→near-start legs.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, Vector3[] aVecs, List<Vector3> bVecs, double lineDistanceSquare = 36100, double spaceBetweenSquare = 250000)
        {
            for (int i = 0; i < aVecs.Length; i++)
            {
                if (onlyPlaneId == i)
                    continue;
                double minDistanceSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                if (minDistanceSquare < lineDistanceSquare)//射线判定空域
                {
                    double realDistanceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                    if (realDistanceSquare < spaceBetweenSquare)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same check with list starts and array ends, as ABypassB uses for near-end→end legs.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, List<Vector3> aVecs, Vector3[] bVecs, double lineDistanceSquare = 36100, double spaceBetweenSquare = 250000)
        {
            for (int i = 0; i < aVecs.Count; i++)
            {
                if (onlyPlaneId == i)
                    continue;
                double minDistanceSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                if (minDistanceSquare < lineDistanceSquare)//射线判定空域
                {
                    double realDistanceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[i], bVecs[i]);
                    if (realDistanceSquare < spaceBetweenSquare)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Assigns ends to starts and returns the ends reordered so that result[i] is the end for
        /// aVecs[i]. First, m greedy rounds each work on the points still unmatched: the point
        /// farthest from their common centroid is fixed, paired with the nearest point of the other
        /// set, and both are removed. Then swapCount passes try rearranging each connected group of
        /// conflicting routes and keep the layout with the fewest conflicts overall.
        /// </summary>
        public static Vector3[] ContactABOut(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint, int swapCount = 5, int crossingLimit = 6)
        {
            int m = aVecs.Length;
            List<int[]> matching = new List<int[]>();
            List<int> aIndex = new List<int>();
            List<int> bIndex = new List<int>();
            for (int i = 0; i < m; i++)
            {
                aIndex.Add(i);
                bIndex.Add(i);
            }

            for (int k = 0; k < m; k++)
            {
                int I = aIndex.Count;
                List<Vector3> allVec = new List<Vector3>();
                for (int i = 0; i < I; i++)
                {
                    allVec.Add(aVecs[aIndex[i]]);
                    allVec.Add(bVecs[bIndex[i]]);
                }
                Vector3 posCenter = GetPosCenter(allVec, true);
                double[] aPosCenterGageLength = new double[I];
                double[] bPosCenterGageLength = new double[I];
                for (int i = 0; i < I; i++)
                {
                    // Squared distances are enough here, because only their order is compared.
                    aPosCenterGageLength[i] = GageLengthSquare(aVecs[aIndex[i]], posCenter);
                    bPosCenterGageLength[i] = GageLengthSquare(bVecs[bIndex[i]], posCenter);
                }
                int aIMaxIndex = GetIndexOfMaxOrMin(aPosCenterGageLength, true);
                int bIMaxIndex = GetIndexOfMaxOrMin(bPosCenterGageLength, true);
                // A tie goes to the else branch, which fixes the farthest end point. The positions
                // found are positions in aIndex and bIndex, so they are mapped back to original
                // indices before the pair is stored.
                if (aPosCenterGageLength[aIMaxIndex] > bPosCenterGageLength[bIMaxIndex])
                {
                    double[] aPosCenterToBVecsLength = new double[I];
                    for (int i = 0; i < I; i++)
                    {
                        aPosCenterToBVecsLength[i] = GageLengthSquare(aVecs[aIndex[aIMaxIndex]], bVecs[bIndex[i]]);
                    }
                    int thisBIMinIndex = GetIndexOfMaxOrMin(aPosCenterToBVecsLength, false);
                    matching.Add(new int[] { aIndex[aIMaxIndex], bIndex[thisBIMinIndex] });
                    aIndex.RemoveAt(aIMaxIndex);
                    bIndex.RemoveAt(thisBIMinIndex);

                }
                else
                {
                    double[] bPosCenterToAVecsLength = new double[I];
                    for (int i = 0; i < I; i++)
                    {
                        bPosCenterToAVecsLength[i] = GageLengthSquare(aVecs[aIndex[i]], bVecs[bIndex[bIMaxIndex]]);
                    }
                    int thisBIMinIndex = GetIndexOfMaxOrMin(bPosCenterToAVecsLength, false);
                    matching.Add(new int[] { aIndex[thisBIMinIndex], bIndex[bIMaxIndex] });
                    aIndex.RemoveAt(thisBIMinIndex);
                    bIndex.RemoveAt(bIMaxIndex);

                }

            }
            Vector3[] newBVecs = CreateNewBVecs(bVecs, matching);
            // Each pass recomputes the conflict pairs from the current layout, so the groups can
            // change from one pass to the next.
            for (int swapTimes = 0; swapTimes < swapCount; swapTimes++)
            {
                List<int[]> nodeSuspect = AirImitation(aVecs, newBVecs);
                List<List<int>> nodeSuspectConnected = FindConnected(nodeSuspect);
                foreach (var item in nodeSuspectConnected)
                {
                    // Groups larger than crossingLimit are left as they are: a group of n gives n!
                    // orderings (6 gives 720), and each one is scored with a full AirImitation
                    // over all routes.
                    if (item.Count > crossingLimit)
                        continue;
                    List<List<int>> itemPermutations = Permutations(item);
                    // Removing the first permutation drops the identity ordering; the current
                    // layout is the first candidate instead, so a group is kept when no
                    // rearrangement has fewer conflicts. A group of size 1 cannot occur, because
                    // each group comes from at least one pair.
                    itemPermutations.RemoveAt(0);
                    // Candidate 0 is the current layout with its score, and every later candidate
                    // has the same index in both lists.
                    List<int> itemAreaSize = new List<int> { AirImitation(aVecs, newBVecs).Count };
                    List<Vector3[]> itemNewBVecs = new List<Vector3[]> { newBVecs };
                    foreach (var perm in itemPermutations)
                    {
                        Vector3[] thisBVecs = newBVecs.ToArray();
                        // Applies a permutation as a chain of swaps along it, which rotates the
                        // ends: for perm [2, 5, 7], slot 2 gets the old slot-5 end, slot 5 the old
                        // slot-7 end and slot 7 the old slot-2 end.
                        for (int i = 0; i < perm.Count - 1; i++)
                        {
                            int swapA = perm[i];
                            int swapB = perm[i + 1];
                            Vector3 valueA = thisBVecs[swapA];
                            thisBVecs[swapA] = thisBVecs[swapB];
                            thisBVecs[swapB] = valueA;
                        }
                        itemAreaSize.Add(AirImitation(aVecs, thisBVecs).Count);
                        itemNewBVecs.Add(thisBVecs);
                    }
                    // Picks a layout with the lowest total conflict count, at random among ties;
                    // later groups in the same pass are tried against this updated layout.
                    newBVecs = itemNewBVecs[GetRandomMinIndex(itemAreaSize)].ToArray();
                }
            }

            return newBVecs;

        }
        /// <summary>
        /// Separates conflicting routes by shifting them across the formation plane. If the
        /// coplanarity check fails or all points are collinear, a message is sent and an empty list
        /// is returned. Otherwise each route i, in order, is moved until it no longer conflicts
        /// with any other route. aVecs and bVecs are changed in place, and those same two arrays
        /// are returned.
        /// </summary>
        public static List<Vector3[]> CollisionLayer(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint,
            double layHight = 220)
        {
            List<Vector3[]> res = new List<Vector3[]>();
            int m = aVecs.Length;

            if (m < 2)
            {
                StrPrint("图案至少要两个点阵！");
                return res;
            }
            Vector3 a = new Vector3(0, 0, 0);
            Vector3 b = new Vector3(0, 0, 0);
            Vector3 c = new Vector3(0, 0, 0);
            Vector3 d = new Vector3(0, 0, 0);
            // Both branches leave the loop after the first pass, so only the quadruple built from
            // indices 0 and m−1 is tested.
            for (int i = 0; i < m; i++)
            {
                a = aVecs[i];
                b = bVecs[m - i - 1];
                c = aVecs[m - i - 1];
                d = bVecs[i];
                if (!IsVecsOnPlane(a, b, c, d))
                {
                    StrPrint("图案不在一个平面!");
                    return res;
                }
                else
                    break;
            }
            bool isOnLine = false;
            // Stops at the first quadruple that is not collinear and leaves a, b, c and d set to
            // it; those points then define the normal.
            for (int i = 0; i < m; i++)
            {
                a = aVecs[i];
                b = bVecs[m - i - 1];
                c = aVecs[m - i - 1];
                d = bVecs[i];
                isOnLine = IsVecsOnLine(a, b, c, d);
                if (!isOnLine)
                {
                    break;
                }
            }
            if (isOnLine)
            {
                StrPrint("所有点都在一条直线上!");
                return res;
            }
            Vector3 vectorSub1 = a - b;
            Vector3 vectorSub2 = c - d;
            // a−b and c−d are two directions within the formation plane, so their cross product is
            // perpendicular to it.
            Vector3 normal = CrossPro(vectorSub1, vectorSub2);
            Vector3 layUnit = normal.Normalized();
            for (int i = 0; i < m; i++)
            {
                int j = 1;
                Vector3 aTemp = aVecs[i];
                Vector3 bTemp = bVecs[i];
                // Routes already processed keep their shifts, so later routes are tested against
                // the moved ones; the loop repeats while any conflict remains.
                while (OnlyImitation(i, aVecs, bVecs))
                {
                    // (j + 1) / 2 is integer division, so the offsets alternate sides and grow:
                    // with the default layHight, j = 1 moves +220, j = 2 moves −220, j = 3 moves
                    // +440 and j = 4 moves −440. Each try starts from the original aTemp and
                    // bTemp, so shifts never add up.
                    Vector3 thisLayUnit = layUnit * ((j + 1) / 2 * layHight);
                    if (j % 2 == 1)
                    {
                        aVecs[i] = aTemp + thisLayUnit;
                        bVecs[i] = bTemp + thisLayUnit;
                    }
                    else
                    {
                        aVecs[i] = aTemp - thisLayUnit;
                        bVecs[i] = bTemp - thisLayUnit;
                    }
                    j++;
                }
            }
            StrPrint("挫层完成！");
            res.Add(aVecs);
            res.Add(bVecs);
            return res;
        }

        /// <summary>
        /// Finds one waypoint per route so that neither start→waypoint nor waypoint→end conflicts
        /// with other routes. Routes are handled from nearest to farthest from the centres, each
        /// checked only against routes already placed. Routes that fail are retried in a second
        /// pass with two extra waypoints, one near the start and one near the end. The result holds
        /// one list after the first pass, three lists after the second, or nothing when conflicts
        /// remain.
        /// </summary>
        public static List<List<Vector3>> ABypassB(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint)
        {
            List<List<Vector3>> res = new List<List<Vector3>>();
            int m = aVecs.Length;
            Vector3 aPosCenter = GetPosCenter(aVecs, true);
            Vector3 bPosCenter = GetPosCenter(bVecs, true);

            double[] centerDistanceS = new double[m];
            for (int i = 0; i < m; i++)
            {
                // The score is the squared distance of the start from the start centroid plus that
                // of the end from the end centroid; routes with the lowest scores are placed
                // first.
                centerDistanceS[i] = GageLengthSquare(aVecs[i], aPosCenter) + GageLengthSquare(bVecs[i], bPosCenter);
            }
            var sortedIndices = Enumerable.Range(0, centerDistanceS.Length).ToArray();
            Array.Sort(sortedIndices, (x, y) => centerDistanceS[x].CompareTo(centerDistanceS[y]));
            List<Vector3> aPassed = new List<Vector3>();
            List<Vector3> bPassed = new List<Vector3>();
            List<Vector3> bPossible = new List<Vector3>();
            List<int> nodeSuspect = new List<int>();
            for (int i = 0; i < m; i++)
            {
                // Example: with m = 20 and i = 5 the message shows 25%.
                StrPrint($"第一次绕行进度：{(int)(((double)(i) / m) * 100)}%");
                bool bIsStop = false;
                int sortedIndice = sortedIndices[i];
                aPassed.Add(aVecs[sortedIndice]);
                bPassed.Add(bVecs[sortedIndice]);
                // The first route has nothing placed before it to conflict with, so it takes the
                // plain midpoint.
                if (i == 0)
                {
                    bPossible.Add(SetMiddleVec(aVecs[sortedIndice], bVecs[sortedIndice], 0.5));
                }
                else
                {
                    bPossible.Add(SetMiddleVec(aVecs[sortedIndice], bVecs[sortedIndice], 0.5));
                    // The lists hold exactly i + 1 entries here, in placement order, so index i is
                    // the current route and the others are routes placed earlier; both legs,
                    // start→waypoint and waypoint→end, are tested.
                    if (!OnlyImitation(i, aPassed, bPossible) && !OnlyImitation(i, bPossible, bPassed))
                        continue;
                    else
                    {
                        // Index i is the last entry, so only the rejected waypoint is removed.
                        bPossible.RemoveAt(i);
                        // Candidates are tried in GetRingVec order, and the first one that is free
                        // of conflict stays.
                        List<Vector3> aAnalogDeposit = GetRingVec(aVecs[sortedIndice], bVecs[sortedIndice], 0.5);
                        foreach (Vector3 item in aAnalogDeposit)
                        {
                            bPossible.Add(item);
                            if (!OnlyImitation(i, aPassed, bPossible) && !OnlyImitation(i, bPossible, bPassed))
                            {
                                bIsStop = true;
                                break;
                            }
                            bPossible.RemoveAt(i);
                        }
                        // When no candidate works, the midpoint is restored so the lists stay
                        // aligned, and the route is recorded by its original index.
                        if (!bIsStop)
                        {
                            bPossible.Add(SetMiddleVec(aVecs[sortedIndice], bVecs[sortedIndice], 0.5));
                            nodeSuspect.Add(sortedIndice);
                        }
                    }
                }
            }
            // Waypoints were stored in placement order; sortedIndices maps them back so that
            // bPossible[k] belongs to route k.
            Vector3[] bPossibleSort = new Vector3[m];
            for (int i = 0; i < m; i++)
            {
                bPossibleSort[sortedIndices[i]] = bPossible[i];
            }
            bPossible = new List<Vector3>(bPossibleSort);
            if (nodeSuspect.Count == 0)
            {
                StrPrint($"第一次绕行通过！");
                res.Add(bPossible);
                return res;
            }
            string nodeSuspectLog = "";
            foreach (int index in nodeSuspect)
                nodeSuspectLog += index.ToString() + "号，";
            nodeSuspectLog += "有碰撞,共" + nodeSuspect.Count.ToString() + "架！";
            StrPrint(nodeSuspectLog);
            StrPrint("第一次绕行未通过，准备开始第二次绕行!");
            List<Vector3> thisAVecs = new List<Vector3>();
            List<Vector3> thisBVecs = new List<Vector3>();
            List<int> nodeSuspectTrue = new List<int>();
            for (int i = 0; i < m; i++)
            {
                // Proportions 0 and 1 reproduce the start and end exactly, so every route begins
                // as four points with zero-length first and last legs.
                thisAVecs.Add(SetMiddleVec(aVecs[i], bPossible[i], 0));
                thisBVecs.Add(SetMiddleVec(bPossible[i], bVecs[i], 1));
            }
            int index2 = 0;
            foreach (int nodeId in nodeSuspect)
            {
                index2++;
                StrPrint($"第二次绕行进度：{(int)(((double)(index2) / nodeSuspect.Count) * 100)}%");
                bool bIsStop = false;
                // Search order: waypoint candidates around the midpoint; then, for each one,
                // near-start candidates around a on the a→waypoint axis (proportion 0); then
                // near-end candidates around b on the waypoint→b axis (proportion 1). paunch 6
                // gives fewer rings than the default 3. The first combination whose four legs are
                // all free of conflict is kept.
                List<Vector3> middleAB1 = GetRingVec(aVecs[nodeId], bVecs[nodeId], 0.5);
                foreach (var middle1Vec in middleAB1)
                {
                    bPossible[nodeId] = middle1Vec;
                    List<Vector3> middleA1B1 = GetRingVec(aVecs[nodeId], bPossible[nodeId], 0, 220, 6);
                    foreach (var thisAVec in middleA1B1)
                    {
                        thisAVecs[nodeId] = thisAVec;
                        List<Vector3> middleA2B2 = GetRingVec(bPossible[nodeId], bVecs[nodeId], 1, 220, 6);
                        foreach (var thisBVec in middleA2B2)
                        {
                            thisBVecs[nodeId] = thisBVec;
                            // Each check compares one leg of this route with the same leg of every
                            // other route; the bIsStop flags then leave all three loops.
                            if (!OnlyImitation(nodeId, aVecs, thisAVecs) && !OnlyImitation(nodeId, thisAVecs, bPossible) &&
                                !OnlyImitation(nodeId, bPossible, thisBVecs) && !OnlyImitation(nodeId, thisBVecs, bVecs))
                            {
                                bIsStop = true;
                                break;
                            }
                        }
                        if (bIsStop)
                            break;
                    }
                    if (bIsStop)
                        break;
                }
                // On failure the route is reset to its straight midpoint form and counted as still
                // in conflict.
                if (!bIsStop)
                {
                    bPossible[nodeId] = SetMiddleVec(aVecs[nodeId], bVecs[nodeId], 0.5);
                    thisAVecs[nodeId] = SetMiddleVec(aVecs[nodeId], bPossible[nodeId], 0);
                    thisBVecs[nodeId] = SetMiddleVec(bPossible[nodeId], bVecs[nodeId], 1);
                    nodeSuspectTrue.Add(nodeId);
                }

            }
            if (nodeSuspectTrue.Count == 0)
            {
                res.Add(thisAVecs);
                res.Add(bPossible);
                res.Add(thisBVecs);
                StrPrint($"第二次绕行通过！");
                return res;
            }
            string nodeSuspectTrueLog = "";
            foreach (int index in nodeSuspectTrue)
                nodeSuspectTrueLog += index.ToString() + "号，";
            nodeSuspectTrueLog += "仍有碰撞,共" + nodeSuspectTrue.Count.ToString() + "架！";
            StrPrint(nodeSuspectTrueLog);
            StrPrint("第二次绕行仍未通过！");
            // Nothing has been added to res on this path, so the caller gets an empty list.
            return res;
        }

        /// <summary>
        /// Points spaced about chordLength apart on a circle of the given radius in the local X–Y
        /// plane (z = 0), starting on the X axis. The count is the circumference divided by
        /// chordLength, rounded down: radius 220 with chord 220 gives 6 points 60° apart, and
        /// radius 440 gives 12. A radius below chordLength/(2π) gives no points.
        /// </summary>
        private static List<Vector3> GetVecsOnCircle(double radius, double chordLength = 220)
        {
            List<Vector3> vecs = new List<Vector3>();

            double circumference = 2 * Math.PI * radius;
            int numObjects = (int)(circumference / chordLength);
            double angleIncrement = 2 * Math.PI / numObjects;
            for (int i = 0; i < numObjects; i++)
            {
                double angle = i * angleIncrement;
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                double z = 0;
                vecs.Add(new Vector3(x, y, z));
            }
            return vecs;
        }

        /// <summary>
        /// The rows are an orthonormal frame whose last axis (row 3) runs along a→b, so circles in
        /// the local X–Y plane lie across the path, and row 4 is the origin.
        /// If a→b is parallel to UnitY, uY normalises a zero vector. Odd offCount values move the
        /// origin toward b, and even ones move it toward a. Example: with offCount = 1,
        /// offSetProportion = middleProportion + layHight / magX.
        /// </summary>
        private static Matrix GetBasisMatrix(Vector3 aVec, Vector3 bVec, double middleProportion = 0.5, int offCount = 0, double layHight = 220)
        {
            Vector3 uX = (bVec - aVec).Normalized();
            Vector3 uY = CrossPro(Vector3.UnitY, uX).Normalized();
            Vector3 uZ = CrossPro(uX, uY);
            double magX = (bVec - aVec).GetMag();
            double offSetProportion;
            // Integer division groups the offsets: offCount 0 keeps middleProportion, 2 subtracts
            // one layHight, 3 adds two and 4 subtracts two, each taken as a fraction of the a→b
            // length magX.
            if (offCount % 2 == 1)
                offSetProportion = middleProportion + (offCount + 2) / 2 * layHight / magX;
            else
                offSetProportion = middleProportion - (offCount + 1) / 2 * layHight / magX;
            Vector3 offsetVec = aVec + (bVec - aVec) * offSetProportion;
            Matrix bMatrix = new Matrix
            {
                M11 = uZ.X,
                M12 = uZ.Y,
                M13 = uZ.Z,
                M21 = uY.X,
                M22 = uY.Y,
                M23 = uY.Z,
                M31 = uX.X,
                M32 = uX.Y,
                M33 = uX.Z,
                M41 = offsetVec.X,
                M42 = offsetVec.Y,
                M43 = offsetVec.Z,
            };
            return bMatrix;
        }
        /// <summary>
        /// Candidate points around the a→b axis. There are count positions along the axis, from
        /// GetBasisMatrix with offCount 0..count−1; each position gives its centre point plus rings
        /// of radius transfer, 2·transfer, … up to (count−1)·transfer. count is the a→b length
        /// divided by paunch·transfer, rounded up and kept between 2 and 15. Example: a length of
        /// 2000 with the defaults gives ceil(3.03) = 4 positions, each with a centre and rings of
        /// 6, 12 and 18 points.
        /// </summary>
        private static List<Vector3> GetRingVec(Vector3 aVec, Vector3 bVec, double middleProportion, double transfer = 220, double paunch = 3)
        {
            List<Vector3> res = new List<Vector3>();

            int count = (int)Math.Ceiling(GageLength(aVec, bVec) / paunch / transfer);
            if (count < 2)
                count = 2;
            if (count > 15)
                count = 15;
            // Candidates come out one position at a time, centre first and then rings from inner
            // to outer; callers try them in this order.
            for (int i = 0; i < count; i++)
            {
                Matrix bMatrix = GetBasisMatrix(aVec, bVec, middleProportion, i, transfer);
                for (int j = 0; j < count; j++)
                {
                    if (j != 0)
                    {
                        List<Vector3> vecsOnCircle = GetVecsOnCircle(j * transfer, transfer);
                        foreach (Vector3 item in vecsOnCircle)
                        {
                            // Each local circle point is transformed by the basis matrix, which
                            // places it around the axis at this position.
                            res.Add(item.Multiply(bMatrix));
                        }
                    }
                    else
                    {
                        // Index 3 selects the origin row, which is the axis point for this
                        // position.
                        res.Add(bMatrix[3]);
                    }
                }
            }
            return res;
        }

    }
}
