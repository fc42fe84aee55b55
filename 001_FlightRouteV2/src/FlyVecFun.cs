/*
 * Plans transitions in which aircraft i flies from aVecs[i] to bVecs[i], and checks those straight
 * legs for conflicts. Two aircraft conflict only when their paths come within LineDistanceSquare
 * of each other and they also come within SpaceBetweenSquare while moving in step over the same
 * normalised time. The public routines build on that test in different ways. One reassigns which
 * end point each aircraft flies to. One projects the formation onto a plane and offsets aircraft
 * along its normal. One searches rings of candidate intermediate waypoints, and one pulls grid
 * start points apart. The static RandomSeed, the two thresholds and singleCircle are shared by
 * every call and read at call time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace FlightRouteV2
{
    public static class FlyVecFun
    {
        /// <summary>
        /// Copies the list in enumeration order. Any element that isn't a Vector3 makes the cast in
        /// the foreach throw.
        /// </summary>
        public static Vector3[] ArrToVec(ArrayList arr)
        {
            int len = arr.Count;
            Vector3[] vector3s = new Vector3[len];
            int i = 0;
            foreach(Vector3 vector3 in arr)
            {
                vector3s[i] = vector3;
                i++;
            }
            return vector3s;
        }
        #region 数组通用操作

        /// <summary>
        /// 取数组最大或最小值（默认取最大值）
        /// </summary>
        /// <param name="arr">数组</param>
        /// <param name="isMax">是否取最大值</param>
        /// <returns>最大或最小值</returns>
        private static double GetMaxOrMin(double[] arr,bool isMax = true)
        {
            // Array.Sort reorders the caller's array in place. Calling with isMax true and then
            // false on the same array therefore works on already sorted data. An empty array
            // throws on the index.
            Array.Sort(arr);
            if (isMax) return arr[arr.Length - 1];
            else return arr[0];
        }

        /// <summary>
        /// 返回数组最大或最小值（默认返回最大值）下标
        /// </summary>
        /// <param name="arr">数组</param>
        /// <param name="isMax">是否取最大值</param>
        /// <returns>位置的下标</returns>
        private static int GetIndexOfMaxOrMin(double[] arr, bool isMax = true)
        {
            // The index array rides along with the keys in Array.Sort(keys, items), so after
            // sorting it maps sorted positions back to original positions. Example: arr {3,1,2}
            // sorts to {1,2,3} with index {1,2,0}, so max gives 0 and min gives 1.
            int[] index = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                index[i] = i;
            }

            // A clone is sorted so the caller's distance array keeps its order; only the index
            // array is read afterwards.
            double[] sorted = (double[])arr.Clone();
            Array.Sort(sorted, index);
            // Array.Sort is not stable, so when several entries tie, which of their indices comes
            // back is not fixed by position.
            return isMax? index[arr.Length - 1]: index[0];
        }

        /// <summary>
        /// 返回列表中最小值的下标，若有多个最小值则随机选定其中一个
        /// </summary>
        /// <param name="list">列表</param>
        /// <returns>返回该下标</returns>
        private static int GetRandomMinIndex(List<int> list)
        {
            // Collects every index that holds the smallest value, then picks one of them. Example:
            // {2,1,1,3} gives min 1 with candidates {1,2}.
            if (list == null || list.Count == 0)
            {
                throw new ArgumentException("列表不能为 null 或为空");
            }


            // Starting at int.MaxValue means the first element always either lowers min or equals
            // it, so a non-empty list always yields at least one candidate.
            int min = int.MaxValue;
            List<int> minIndices = new List<int>();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] < min)
                {
                    min = list[i];
                    minIndices.Clear();
                    minIndices.Add(i);
                }
                else if (list[i] == min)
                {
                    minIndices.Add(i);
                }
            }

            if (minIndices.Count == 0)
            {
                throw new InvalidOperationException("列表中没有找到最小值");
            }

            // A new Random seeded with RandomSeed on every call picks the same position for the
            // same candidate count, until RandomSeed is changed.
            Random random = new Random(RandomSeed);
            return minIndices[random.Next(minIndices.Count)];
        }

        /// <summary>
        /// Receives a progress value. ABypassB passes i * 100 / count, an integer percentage.
        /// </summary>
        public delegate void Schedule(int val);

        /// <summary>
        /// Receives each log line the planning routines print.
        /// </summary>
        public delegate void SomeCalculateWay(string str);

        /// <summary>
        /// 把二位数组里，不同的元素，提取出来，放进数组里
        /// </summary>
        /// <param name="twoArr"></param>
        /// <returns></returns>
        private static List<int> TwoArrToArr(List<int[]> twoArr)
        {
            // Flattens conflict pairs into the distinct indices they mention, in first-seen order.
            // Only elements 0 and 1 of each array are read. Example: [[0,3],[3,5]] gives [0,3,5].
            // IndexOf makes this quadratic in the number of distinct values.
            List<int> list = new List<int>();
            foreach (var arr in twoArr)
            {
                int a = list.IndexOf(arr[0]);
                if (a < 0)
                {
                    list.Add(arr[0]);

                }
                int b = list.IndexOf(arr[1]);
                if (b < 0)
                {
                    list.Add(arr[1]);
                }

            }
            return list;
        }
        #endregion

        #region 数组排列

        /// <summary>
        /// 构建图结构，查找无向图的连通分支
        /// </summary>
        /// <param name="arr">二位数组
        /// [[1,2],
        ///  [1,3],
        ///  [3,4],
        ///  [5,6]]
        /// </param>
        /// <returns> [
        ///[1, 2, 3, 4],(1和2相关,1和3相关,3和4相关 连接)
        ///[5, 6] (5和6相关 连接)
        ///]
        /// </returns>
        private static List<List<int>> FindConnected(List<int[]> arr)

        {
            // 构建图结构
            var graph = new Dictionary<int, List<int>>();
            // Every node that appears in any pair gets a graph entry and a visited flag before any
            // edge is added, so the lookups in the edge loop and in DFS cannot miss.
            var visited = new Dictionary<int, bool>();
            var connectedList = new List<List<int>>();

            // 初始化图结构和访问状态
            foreach (var pair in arr)
            {
                foreach (var node in pair)
                {
                    if (!graph.ContainsKey(node))
                    {
                        graph[node] = new List<int>();
                        visited[node] = false;
                    }
                }
            }

            // 构建图
            foreach (var pair in arr)
            {
                // Edges are added both ways because the conflict relation is symmetric. A repeated
                // pair only adds duplicate neighbour entries, which the visited check skips.
                graph[pair[0]].Add(pair[1]);
                graph[pair[1]].Add(pair[0]);
            }

            // 查找所有连通分支
            foreach (var node in graph.Keys)
            {
                // Each unvisited node starts a new component. The DFS marks the whole component,
                // so no node appears in two result lists.
                if (!visited[node])
                {
                    var connected = new List<int>();
                    // DFS is recursive, so its depth can reach the number of nodes in the
                    // component.
                    DFS(node, connected, graph, visited);
                    connectedList.Add(connected);
                }
            }

            return connectedList;
        }

        /// <summary>
        /// 深度优先搜索的调用
        /// </summary>
        /// <param name="node"></param>
        /// <param name="connected"></param>
        /// <param name="graph"></param>
        /// <param name="visited"></param>
        private static void DFS(int node, List<int> connected, Dictionary<int, List<int>> graph, Dictionary<int, bool> visited)
        {
            // Marking before descending stops cycles such as 1-2-3-1 from recursing forever. Nodes
            // are appended in visit order.
            visited[node] = true;
            connected.Add(node);

            foreach (var neighbor in graph[node])
            {
                if (!visited[neighbor])
                {
                    DFS(neighbor, connected, graph, visited);
                }
            }
        }

        /// <summary>
        /// 深度优先排列的调用
        /// </summary>
        /// <param name="array">数组</param>
        /// <returns>深度优先搜索数组得到的排列</returns>
        private static List<List<int>> Permutations(List<int> array)
        {
            // Returns n! lists for n items, so a group of 6 gives 720. With one item the single
            // permutation is the input. With zero items the loop range is empty and nothing is
            // returned.
            var result = new List<List<int>>();
            // The recursive helper works on this same list and restores it by swapping back, so
            // the caller's list is unchanged afterwards.
            GeneratePermutations(array, 0, array.Count - 1, result);
            return result;
        }

        /// <summary>
        /// 深度优先排列
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="start">起始下标</param>
        /// <param name="end">终止下标</param>
        /// <param name="result">结果数组</param>
        private static void GeneratePermutations(List<int> array, int start, int end, List<List<int>> result)
        {
            // When only one position is left there is nothing more to swap, so the current
            // arrangement is copied into the result. A copy is needed because the same list keeps
            // being mutated.
            if (start == end)
            {
                result.Add(new List<int>(array));
            }
            else
            {
                // The first pass of each level swaps start with itself. The very first permutation
                // produced therefore equals the input order, which ContactABOut relies on. For
                // [1,2,3] the order is 123, 132, 213, 231, 321, 312.
                for (int i = start; i <= end; i++)
                {
                    // 交换位置
                    int temp = array[start];
                    array[start] = array[i];
                    array[i] = temp;

                    // 递归生成下一个排列
                    GeneratePermutations(array, start + 1, end, result);

                    // 恢复位置（回溯）
                    temp = array[start];
                    // Swapping back undoes the swap above. Each loop pass then starts from the
                    // same arrangement, and the list is restored for the level above.
                    array[start] = array[i];
                    array[i] = temp;
                }
            }
        }

        /// <summary>
        /// 创建新的bvecs
        /// </summary>
        /// <param name="bVecs"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        private static Vector3[] CreateNewBVecs(Vector3[] bVecs,List<int[]> match)
        {
            
            // Each match entry [aIndex, bIndex] places bVecs[bIndex] at slot aIndex, so slot i
            // becomes the end point for start i. Slots no entry names keep Vector3's default
            // value.
            Vector3[] newVecsVec = new Vector3[bVecs.Length];
            foreach (int[] info in match)
            {
                newVecsVec[info[0]] = bVecs[info[1]];
            }
            return newVecsVec;
        }

        /// <summary>
        /// 移除数组中的指定下标
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="indicesToRemove"></param>
        /// <returns></returns>
        private static T[] RemoveElementsAtIndices<T>(T[] array, List<int> indicesToRemove)
        {
            // With nothing to remove, the same array instance is returned rather than a copy.
            if (indicesToRemove == null || indicesToRemove.Count == 0)
            {
                return array;
            }

            // The result length subtracts one per list entry. The list must hold distinct indices
            // inside the array for the copy loop to fill it exactly.
            T[] result = new T[array.Length - indicesToRemove.Count];
            int resultIndex = 0;
            for (int i = 0; i < array.Length; i++)
            {
                // List.Contains makes this O(array length × list length); order of the kept
                // elements is preserved.
                if (!indicesToRemove.Contains(i))
                {
                    result[resultIndex] = array[i];
                    resultIndex++;
                }
            }
            return result;
        }
        #endregion

        #region 无人机几何通用操作
        


        /// <summary>
        /// 设置一个点，根据所输入的第三个参数作为中点的判定
        /// </summary>
        /// <param name="aVec"></param>
        /// <param name="bVec"></param>
        /// <param name="middlePos">0-1 中点位置</param>
        /// <returns></returns>
        private static Vector3 SetMiddleVec(Vector3 aVec,Vector3 bVec,double middlePos = 0.5)
        { 
            // Linear interpolation from aVec to bVec. middlePos 0 gives aVec, 1 gives bVec, and
            // values outside 0..1 extrapolate. Example: a=(0,0,0), b=(10,0,0) and 0.1 give
            // (1,0,0).
            return (bVec - aVec) * middlePos + aVec;
        }


        /// <summary>
        /// 求 向量 v1 与 v2 的 距离
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static double GageLength(Vector3 v1, Vector3 v2)
        {
            // Square root of the squared distance. Threshold comparisons elsewhere use the squared
            // form and skip the root.
            return Math.Sqrt(GageLengthSquare(v1,v2));
        }

        /// <summary>
        /// 求 向量 v1 与 v2 的 距离的平方
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static double GageLengthSquare(Vector3 v1, Vector3 v2)
        {
            // Squared distance, compared directly against squared thresholds.
            // staticThresholdSquare 25, for example, accepts points within 5 units.
            return Math.Pow(v1.X - v2.X, 2) + Math.Pow(v1.Y - v2.Y, 2) + Math.Pow(v1.Z - v2.Z, 2);
        }

        /// <summary>
        /// 向量点乘
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static double DotPro(Vector3 v1, Vector3 v2)
        {
            // Plain dot product; its sign tells whether two directions point the same way
            // (positive) or opposite (negative).
            return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        }

        /// <summary>
        /// 向量叉乘
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static Vector3 CrossPro(Vector3 v1, Vector3 v2)
        {
            // Right-handed cross product. For example (1,0,0)×(0,1,0) = (0,0,1), and parallel
            // inputs give the zero vector.
            double x = v1.Y * v2.Z - v1.Z * v2.Y;
            double y = v1.Z * v2.X - v1.X * v2.Z;
            double z = v1.X * v2.Y - v1.Y * v2.X;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// 计算 矢量v1到矢量v2的夹角
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static double AngleBetween(Vector3 v1, Vector3 v2)
        {
            // The result is in degrees, from 0 to 180. Perpendicular vectors give 90, which
            // NormalPull compares against.
            double dotProduct = DotPro(v1, v2);

            // atan2(|v1×v2|, v1·v2) gives the unsigned angle in 0..π and stays accurate near 0 and
            // π, unlike acos.
            double theta = Math.Atan2(CrossPro(v1, v2).GetMag(),dotProduct);
            // Converts radians to degrees, e.g. π/2 becomes 90.
            return theta* (180 / Math.PI);
        }

        /// <summary>
        /// 计算矢量vec4（经过向量vec3）在平面上（向量vec1与向量vec2 叉乘）的投影
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <param name="vec3"></param>
        /// <param name="vec4"></param>
        /// <returns></returns>
        private static Vector3 CalculateIntersectionPoint(Vector3 vec1, Vector3 vec2, Vector3 vec3, Vector3 vec4)
        {
            // The plane is the one through vec1, vec2 and vec3, and its normal comes from two edge
            // vectors.
            Vector3 normal = CrossPro(vec2 - vec1, vec3 - vec1);
            normal.Normalize(1);
            // For every point p on the plane, normal·p equals this value, so it is the plane's
            // offset along the normal.
            double dist = DotPro(normal,vec1);
            // Signed distance of vec4 from the plane along the unit normal.
            double horizon = DotPro(normal, vec4) - dist;
            // Removing that component is an orthogonal projection. Example: the plane z=0 through
            // (0,0,0),(1,0,0),(0,1,0) has normal (0,0,1), and vec4=(2,3,5) has horizon 5, giving
            // (2,3,0).
            return vec4 - normal * horizon;

        }

        /// <summary>
        /// 找到 组成平面点最多的点集下标集合
        /// </summary>
        /// <param name="vecs"></param>
        /// <returns></returns>
        public static List<int> FindMaxPlaneIndices(Vector3[] vecs)
        {
            // 4个点确定唯一平面
            int maxPoints = 0;
            // Tries every triple i<j<k as a plane and counts points that lie on it within
            // IsVecsOnPlane's tolerance. This costs O(n⁴) plane tests.
            List<int> maxPointsArr = new List<int>();
            int len = vecs.Length;
            for (int i = 0; i < len; i++)
            {
                for (int j = i + 1; j < len; j++)
                {
                    for (int k = j + 1; k < len; k++)
                    {
                        // The count starts at 3 for the triple itself. Only points with index
                        // above k are tested, so points earlier than k that also lie on the plane
                        // are not counted for this triple.
                        int count = 3;
                        for (int l = k + 1; l < len; l++)
                        {
                            if(IsVecsOnPlane(vecs[i], vecs[j], vecs[k], vecs[l]))
                            {
                                count++;
                            }
                        }
                        // Strict greater-than keeps the earliest triple among equal counts. With
                        // exactly three points the result is [0,1,2]; with fewer it stays empty.
                        if (count > maxPoints)
                        {
                            maxPoints = count;
                            maxPointsArr.Clear();
                            maxPointsArr.Add(i);
                            maxPointsArr.Add(j);
                            maxPointsArr.Add(k);
                            // The same test is repeated to record the coplanar indices. The result
                            // lists the three plane points first, which CollisionLayer uses as the
                            // plane definition.
                            for (int l = k + 1; l < len; l++)
                            {
                                if (IsVecsOnPlane(vecs[i], vecs[j], vecs[k], vecs[l]))
                                {
                                    maxPointsArr.Add(l);
                                }
                            }
                        }
                    }
                }
            }
            return maxPointsArr;
        }

        /// <summary>
        /// 判断四个向量是否在同一平面内
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <param name="vec3"></param>
        /// <param name="vec4"></param>
        /// <returns></returns>
        private static bool IsVecsOnPlane(Vector3 vec1, Vector3 vec2, Vector3 vec3, Vector3 vec4)
        {
            // Edge vectors from vec1 are used, so the test depends only on relative positions.
            Vector3 vec12 = vec2 - vec1;
            Vector3 vec13 = vec3 - vec1;
            Vector3 vec14 = vec4 - vec1;

            Vector3 crossProduct = CrossPro(vec12, vec13);
            // Dividing the triple product by the normal's length gives vec4's perpendicular
            // distance from the plane through the first three points. If those three are
            // collinear, this is 0/0 = NaN and the comparison below returns false.
            double dotProduct = DotPro(crossProduct, vec14) / crossProduct.GetMag();
            // The tolerance is an absolute distance of 10 units, not a fraction of the point
            // spread.
            double accuracy = 10;
            return Math.Abs(dotProduct) < accuracy;

        }

        /// <summary>
        /// 判断 vec1，vec2，vec3是否在同一条直线上
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <param name="vec3"></param>
        /// <returns></returns>
        private static bool IsVecsOnLine(Vector3 vec1, Vector3 vec2, Vector3 vec3)
        {
            // Measures the angle at vec1 between the directions to vec2 and vec3.
            Vector3 vec12 = vec2 - vec1;
            Vector3 vec13 = vec3 - vec1;

            double dotProduct = DotPro(vec12, vec13);

            // Atan2 with a non-negative first argument yields 0 to π. A vec3 lying on the line but
            // on the far side of vec1 from vec2 gives about 180 degrees and fails the test. If
            // vec2 equals vec1, atan2(0,0) is 0 and the test passes.
            double theta = Math.Atan2(CrossPro(vec12, vec13).GetMag(), dotProduct);
            double angle = theta * (180 / Math.PI);
            // Example: (0,0,0),(1,0,0),(2,0.1,0) gives about 2.9 degrees, so the points count as
            // on one line.
            if (Math.Abs(angle) < 10)
                return true;
            return false;

        }

        /// <summary>
        /// 判断P点是否在AB和CD所构成的两条线之间 true:是  false:不是
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <param name="D"></param>
        /// <param name="P"></param>
        /// <returns></returns>
        private static bool IsPointBetweenLines(Vector3 A, Vector3 B, Vector3 C, Vector3 D, Vector3 P)
        {
            // Y is zeroed on every point, so the test runs in the horizontal XZ plane.
            A = new Vector3(A.X, 0, A.Z);
            B = new Vector3(B.X, 0, B.Z);
            C = new Vector3(C.X, 0, C.Z);
            D = new Vector3(D.X, 0, D.Z);
            P = new Vector3(P.X, 0, P.Z);
            // 计算向量AB、CD、AP和CP
            Vector3 AB = new Vector3(B.X - A.X, B.Y - A.Y, B.Z - A.Z);
            Vector3 CD = new Vector3(D.X - C.X, D.Y - C.Y, D.Z - C.Z);
            Vector3 AP = new Vector3(P.X - A.X, P.Y - A.Y, P.Z - A.Z);
            Vector3 CP = new Vector3(P.X - C.X, P.Y - C.Y, P.Z - C.Z);

            // 计算叉乘积
            double crossProduct1 = (AB.X * AP.Z - AB.Z * AP.X);
            // Each value is the 2D cross product in XZ, and its sign says which side of the
            // directed line the point is on. Example: lines x=0 and x=2 both directed +Z, with
            // P=(1,0,0.5), give -1 and +1. The product is negative, so P is between them. A point
            // exactly on either line gives 0 and counts as not between.
            double crossProduct2 = (CD.X * CP.Z - CD.Z * CP.X);

            // 判断P是否在AB和CD之间
            return crossProduct1 * crossProduct2 < 0;
        }
        /// <summary>
        /// 判断是否变量是否是0
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        private static bool IsZero(this Vector3 vector)
        {
            // Exact comparison with no tolerance.
            return vector.X == 0 && vector.Y == 0 && vector.Z == 0;
        }

        /// <summary>
        /// 计算两条线段之间最近距离的平方
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        private static double NearestSquareOfLine(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
        {
            //避免a1，a2相同或b1，b2相同时分母出现0的情况。
            if (a1 == a2) a2 += 1;
            // The code above and this line apply the Vector3 + 1 operator so that neither segment
            // has coincident ends before the parameters are derived.
            if (b1 == b2) b2 += 1;
            //求出两直线的六个参数。
            double ux = a2.X - a1.X;
            // u and v are the segment directions and w runs from b1 to a1. Points on the segments
            // are a1 + s·u and b1 + t·v, with s and t in 0..1.
            double uy = a2.Y - a1.Y;
            double uz = a2.Z - a1.Z;
            double vx = b2.X - b1.X;
            double vy = b2.Y - b1.Y;
            double vz = b2.Z - b1.Z;
            double wx = a1.X - b1.X;
            double wy = a1.Y - b1.Y;
            double wz = a1.Z - b1.Z;
            //以下为距离公式推导出来的结果，*2均为化简得到，结果一样。
            double a = ux * ux + uy * uy + uz * uz;
            // a=u·u, b=u·v, c=v·v, d=u·w and e=v·w are the coefficients of the squared-distance
            // quadratic in s and t.
            double b = ux * vx + uy * vy + uz * vz;
            double c = vx * vx + vy * vy + vz * vz;
            double d = ux * wx + uy * wy + uz * wz;
            double e = vx * wx + vy * wy + vz * wz;
            // D = ac − b² is zero exactly when the segments are parallel.
            double D = a * c - b * b;

            //sc、tc接近于两直线参数系数，sN、tN、SD经过后续推导表示为临时变量。
            double sc = 0.0;
            // Parameters are kept as numerator/denominator pairs (sN/sD, tN/tD) so that clamping
            // can replace them without dividing early.
            double sN = 0.0;
            double sD = D;
            double tc = 0.0;
            double tN = 0.0;
            double tD = D;

            if (IsEqual(D, 0.0))
            {
                //如果D=0，则令sN = 0，sD = 1，tN = e，tD = c。
                sN = 0.0;
                // Parallel case: s is fixed at 0 (point a1) and t is solved as e/c for the closest
                // point on b.
                sD = 1.0;
                tN = e;
                tD = c;
            }
            else
            {
                //求出当前参数情况下的sN、tN。
                sN = b * e - c * d;
                // Unclamped closest-point parameters of the two infinite lines, s = sN/D and t =
                // tN/D.
                tN = a * e - b * d;

                //sN如果小于0，则sc=0，更新D=c，sN=e; sN如果大于D，则sc=1，N=D+b，D=c
                if (sN < 0.0)
                {
                    // s fell below 0, so it is clamped to a1 and t is recomputed as e/c for that
                    // end.
                    sN = 0.0;
                    tN = e;
                    tD = c;
                }
                else if (sN > sD)
                {
                    // s passed 1, so it is clamped to a2 and t is recomputed as (e+b)/c.
                    sN = sD;
                    tN = e + b;
                    tD = c;
                }
            }

            //tN如果小于0，则tc=0，重新计算sN; tN如果大于tD，则tc=1，重新计算sN
            if (tN < 0.0)
            {
                // t fell below 0, so t is clamped to b1 and s is re-solved as −d/a, itself clamped
                // to 0..1.
                tN = 0.0;

                // A negative −d clamps s to 0, a value above a clamps s to 1, and anything else
                // keeps s = −d/a.
                if (-d < 0.0)
                    sN = 0.0;
                else if (-d > a)
                    sN = sD;
                else
                {
                    sN = -d;
                    sD = a;
                }
            }
            else if (tN > tD)
            {
                // t passed 1, so t is clamped to b2 and s is re-solved as (b − d)/a, clamped the
                // same way.
                tN = tD;

                if ((-d + b) < 0.0)
                    sN = 0.0;
                else if ((-d + b) > a)
                    sN = sD;
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }

            //求出两线段上最近点的参数sc、tc。
            if (IsEqual(sN, 0.0))
                sc = 0.0;
            else
                sc = sN / sD;

            // A numerator within IsEqual's tolerance of zero gives parameter 0 directly instead of
            // being divided.
            if (IsEqual(tN, 0.0))
                tc = 0.0;
            else
                tc = tN / tD;

            //化简得出dist和dist的平方，方便下一步计算。
            double dist_x = (wx + sc * ux - tc * vx);
            // The difference between the two closest points is w + sc·u − tc·v. Example: a from
            // (0,0,0) to (2,0,0) and b from (1,−1,3) to (1,1,3) give sc = tc = 0.5 and a squared
            // distance of 9.
            double dist_y = (wy + sc * uy - tc * vy);
            double dist_z = (wz + sc * uz - tc * vz);

            // Squared length of that difference. Callers compare it to LineDistanceSquare, so no
            // root is taken.
            return dist_x * dist_x + dist_y * dist_y + dist_z * dist_z;
        }

        /// <summary>
        /// Absolute tolerance of 1e-7, the same regardless of how large the numbers are.
        /// </summary>
        private static bool IsEqual(double x, double y)
        {
            if (Math.Abs(x - y) < 0.0000001)
            {
                return true;
            }
            return false;
        }

        /// <summary>  
        /// 计算两个同时匀速运动的点（a1到a2，b1到b2）之间最短距离的平方  
        /// </summary>  
        /// <param name="a1">第一个点的起点</param>  
        /// <param name="a2">第一个点的终点</param>  
        /// <param name="b1">第二个点的起点</param>  
        /// <param name="b2">第二个点的终点</param>  
        /// <returns>运动过程中两点之间的最短距离的平方</returns>  
        private static double MinDistanceSquareOfLine(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
        {
            // Both points move uniformly over the same time t in 0..1: a1 + t(a2−a1) and b1 +
            // t(b2−b1). Their separation is n2 + t·u.
            Vector3 n2 = b1 - a1;
            Vector3 u = b2 - b1 - (a2 - a1);

            // det is |u|²; minimising |n2 + t·u|² gives t = −(n2·u)/det.
            double det = DotPro(u, u);
            double t;
            // det is zero when both move with the same velocity. The separation is then constant,
            // so t = 0 gives the same value.
            if (det != 0)
            {
                // Clamping keeps the minimum inside the flight. Example: a from (0,0,0) to
                // (10,0,0) and b from (10,0,0) to (0,0,0) give n2=(10,0,0), u=(−20,0,0), det=400
                // and t=0.5, a separation of 0 at mid-flight.
                t = Math.Max(0.0, Math.Min(1.0, -DotPro(n2, u) / det));
            }
            else
            {
                t = 0;
            }

            return (n2 + u * t).GetMagSquared();
        }
        
        /// <summary>
        /// 计算 点集中心点
        /// </summary>
        /// <param name="pos">列表</param>
        /// <param name="isCentroid">true：中心点和形心一样，false：以图形外接矩形的中心作为图形中心</param>
        /// <returns></returns>
        public static Vector3 GetPosCenter(Vector3[] pos, bool isCentroid = true)
        {
            // An empty array divides by zero in the centroid branch and throws in the bounding-box
            // branch.
            int length = pos.Length;
            // Centroid: the mean of all points. Example: x values 0, 2 and 10 give 4, while the
            // bounding-box branch below gives 5.
            if (isCentroid)
            {
                
                double tx = 0, ty = 0, tz = 0;

                foreach (var p in pos)
                {
                    tx += p.X;
                    ty += p.Y;
                    tz += p.Z;
                }

                tx = tx / length;
                ty = ty / length;
                tz = tz / length;
                return new Vector3(tx, ty, tz);
            }
            else
            {
                // Coordinates are copied into local arrays because GetMaxOrMin sorts its argument
                // in place.
                double[] x = new double[length];
                double[] y = new double[length];
                double[] z = new double[length];

                int i = 0;
                foreach (var p in pos)
                {
                    x[i] = p.X;
                    y[i] = p.Y;
                    z[i] = p.Z;
                    i++;
                }

                // Midpoint of the minimum and maximum on each axis, which is the centre of the
                // axis-aligned bounding box.
                double tx = (GetMaxOrMin(x, true) + GetMaxOrMin(x, false)) / 2;
                double ty = (GetMaxOrMin(y, true) + GetMaxOrMin(y, false)) / 2;
                double tz = (GetMaxOrMin(z, true) + GetMaxOrMin(z, false)) / 2;
                return new Vector3(tx, ty, tz);
            }
        }

        /// <summary>
        /// Same computation for a List. ContactABOut calls it with the default centroid mode.
        /// </summary>
        private static Vector3 GetPosCenter(List<Vector3> pos, bool isCentroid = true)
        {
            int length = pos.Count;
            if (isCentroid)
            {

                double tx = 0, ty = 0, tz = 0;

                foreach (var p in pos)
                {
                    tx += p.X;
                    ty += p.Y;
                    tz += p.Z;
                }

                tx = tx / length;
                ty = ty / length;
                tz = tz / length;
                return new Vector3(tx, ty, tz);
            }
            else
            {
                double[] x = new double[length];
                double[] y = new double[length];
                double[] z = new double[length];

                int i = 0;
                foreach (var p in pos)
                {
                    x[i] = p.X;
                    y[i] = p.Y;
                    z[i] = p.Z;
                    i++;
                }

                double tx = (GetMaxOrMin(x, true) + GetMaxOrMin(x, false)) / 2;
                double ty = (GetMaxOrMin(y, true) + GetMaxOrMin(y, false)) / 2;
                double tz = (GetMaxOrMin(z, true) + GetMaxOrMin(z, false)) / 2;
                return new Vector3(tx, ty, tz);
            }
        }


        /// <summary>
        /// 获取 x y z轴上的长度
        /// </summary>
        /// <param name="pos">三维向量数组</param>
        /// <returns>1x3的数组 包含 x 轴距离 ， y 轴距离， z 轴距离</returns>
        public static double[] GetVecsWithHighLength(Vector3[] pos)
        {
            //找x，y，z轴上位置最大差
            List<double> x = new List<double>();
            // Extent along each axis is max minus min. Example: X values 1, 4 and 9 give 8. An
            // empty input makes Max throw.
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            foreach (var p in pos)
            {
                x.Add(p.X);
                y.Add(p.Y);
                z.Add(p.Z);
            }
            // Index 0 is the X extent, 1 the Y extent and 2 the Z extent.
            double[] len = new double[3];
            len[0] = x.Max() - x.Min();
            len[1] = y.Max() - y.Min();
            len[2] = z.Max() - z.Min();
            return len;
        }

        #endregion

        #region 碰撞检测功能区
        /// <summary>
        /// 检测两个数组之间是否存在相对运动的碰撞
        /// </summary>
        /// <param name="aVecs"></param>
        /// <param name="bVecs"></param>
        /// <returns>二位数组：[首位]表示两数组中相撞的两个元素的id</returns>
        private static List<int[]> AirImitation(Vector3[] aVecs, Vector3[] bVecs)
        {
            // Aircraft i flies from aVecs[i] to bVecs[i], and bVecs needs at least as many entries
            // as aVecs. The nested loop visits each unordered pair once, n(n−1)/2 pairs in all.
            List<int[]> list = new List<int[]>();
            int len = aVecs.Length;
            for (int i = 0; i < len; i++)
            {
                // The second index is i + 1 + j, so it always exceeds i and no aircraft is tested
                // against itself.
                for (int j = 0; i + 1 + j < len; j++)
                {
                    double lineSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                    // The path test ignores timing, so a pair only goes on to the timed test when
                    // the routes pass near each other.
                    if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                    {
                        // The timed test checks whether the aircraft are actually close at the
                        // same moment. A pair counts only when both distances are under their
                        // thresholds.
                        double spaceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                        if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                        {
                            // Each entry is [lower index, higher index], and Count is the number
                            // of conflicting pairs.
                            list.Add(new int[] { i, i + 1 + j });
                        }
                    }
                }
            }
            return list;

        }
        /// <summary>
        /// List/List form of the same pairwise test. ABypassB uses it for legs between two waypoint
        /// lists.
        /// </summary>
        private static List<int[]> AirImitation(List<Vector3> aVecs, List<Vector3> bVecs)
        {
            List<int[]> list = new List<int[]>();
            int len = aVecs.Count;
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; i + 1 + j < len; j++)
                {
                    double lineSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                    if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                    {
                        double spaceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                        if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                        {
                            list.Add(new int[] { i, i + 1 + j });
                        }
                    }
                }
            }
            return list;

        }
        /// <summary>
        /// Array-to-List form, used for the leg from original starts to a waypoint list.
        /// </summary>
        private static List<int[]> AirImitation(Vector3[] aVecs, List<Vector3> bVecs)
        {
            List<int[]> list = new List<int[]>();
            int len = aVecs.Length;
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; i + 1 + j < len; j++)
                {
                    double lineSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                    if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                    {
                        double spaceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                        if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                        {
                            list.Add(new int[] { i, i + 1 + j });
                        }
                    }
                }
            }
            return list;

        }
        /// <summary>
        /// List-to-array form, used for the leg from a waypoint list to original ends.
        /// </summary>
        private static List<int[]> AirImitation(List<Vector3> aVecs, Vector3[] bVecs)
        {
            List<int[]> list = new List<int[]>();
            int len = aVecs.Count;
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; i + 1 + j < len; j++)
                {
                    double lineSquare = NearestSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                    if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                    {
                        double spaceSquare = MinDistanceSquareOfLine(aVecs[i], bVecs[i], aVecs[i + 1 + j], bVecs[i + 1 + j]);
                        if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                        {
                            list.Add(new int[] { i, i + 1 + j });
                        }
                    }
                }
            }
            return list;

        }
        /// <summary>
        /// 检测指定id测 与其他存在相对运动的碰撞（目前指定为人工操作出现问题调整单架的下标）
        /// </summary>
        /// <param name="onlyPlaneId"></param>
        /// <param name="aVecs"></param>
        /// <param name="bVecs"></param>
        /// <returns></returns>
        private static bool OnlyImitation(int onlyPlaneId, Vector3[] aVecs, Vector3[] bVecs)
        {
            // Tests only onlyPlaneId against every other aircraft, which costs O(n) instead of the
            // O(n²) full scan. It returns true as soon as one conflict is found.
            int j = 0;
            while (j < aVecs.Length)
            {
                // Skipping the aircraft's own index avoids testing it against itself, which would
                // always report a conflict.
                if (onlyPlaneId == j)
                { 
                    j++;
                    continue;
                }
                // The same two-stage check as AirImitation, with onlyPlaneId as the first
                // aircraft.
                double lineSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[ j], bVecs[ j]);
                if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                {
                    double spaceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[ j], bVecs[ j]);
                    if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                    {
                        return true;
                    }
                }
                j++;

            }
            // Reached only when no other aircraft conflicts with onlyPlaneId.
            return false;

        }

        /// <summary>
        /// List/List form of the single-aircraft test. ABypassB uses it for a leg between two
        /// waypoint lists.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, List<Vector3> aVecs, List<Vector3> bVecs)
        {
            int j = 0;
            while (j < aVecs.Count)
            {
                if (onlyPlaneId == j)
                {
                    j++;
                    continue;
                }
                double lineSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                {
                    double spaceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                    if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                    {
                        return true;
                    }
                }
                j++;

            }
            return false;

        }
        /// <summary>
        /// Array/List form, used by ABypassB for the leg from the start points to the first
        /// waypoint.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, Vector3[] aVecs, List<Vector3> bVecs)
        {
            int j = 0;
            while (j < aVecs.Length)
            {
                if (onlyPlaneId == j)
                {
                    j++;
                    continue;
                }
                double lineSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                {
                    double spaceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                    if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                    {
                        return true;
                    }
                }
                j++;

            }
            return false;

        }
        /// <summary>
        /// List/array form, used by ABypassB for the leg from the last waypoint to the end points.
        /// </summary>
        private static bool OnlyImitation(int onlyPlaneId, List<Vector3> aVecs, Vector3[] bVecs)
        {
            int j = 0;
            while (j < aVecs.Count)
            {
                if (onlyPlaneId == j)
                {
                    j++;
                    continue;
                }
                double lineSquare = NearestSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                if (lineSquare < LineDistanceSquare)//运行路线的平方距离小于LineDistanceSquare
                {
                    double spaceSquare = MinDistanceSquareOfLine(aVecs[onlyPlaneId], bVecs[onlyPlaneId], aVecs[j], bVecs[j]);
                    if (spaceSquare < SpaceBetweenSquare)//最小距离平方小于SpaceBetweenSquare
                    {
                        return true;
                    }
                }
                j++;

            }
            return false;

        }
        #endregion

        #region 智能换选点化方法

        /// <summary>
        /// 选择安全最优的路径
        /// </summary>
        /// <param name="aVecs">开始点数组</param>
        /// <param name="bVecs">结束点数组</param>
        /// <param name="StrPrint">打印函数</param>
        /// <param name="isStaticSkip">路线交换方式</param>
        /// <param name="staticThresholdSquare">路线交换方式，阈值参数是平方</param>
        /// <param name="isSwap">是否交换</param>
        /// <param name="swapCount">交换迭代次数（设初值小一些）</param>
        /// <param name="crossingLimit">交换路线的条数上限</param>
        /// <returns></returns>
        public static Vector3[] ContactABOut(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint, bool isStaticSkip = true,double staticThresholdSquare = 25, bool isSwap = true,
            int swapCount = 5, int crossingLimit = 6)
        {
            // Elapsed time is measured in whole Unix seconds, so runs shorter than a second report
            // 0.
            long unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            StrPrint("-------智能选择路径计算，开始-------");
            int len = aVecs.Length;
            List<int> aMidChange = new List<int>();
            List<int> bMidChange = new List<int>();
            // Copies, so the caller's arrays are never reordered or trimmed.
            Vector3[] aMid = aVecs.ToArray();
            Vector3[] bMid = bVecs.ToArray();
            // Static skip: for each start, the first end within the threshold is taken. That
            // aircraft is removed from planning, and at the end it is given its own start position
            // as its end.
            if (isStaticSkip)
            {
                for (int i = 0; i < len; i++)
                {
                    for (int j = 0; j < len; j++)
                    {
                        if (GageLengthSquare(aVecs[i], bVecs[j]) <= staticThresholdSquare)
                        {
                            // The loop over i runs in ascending order, so aMidChange is ascending.
                            // bMidChange holds whichever end matched, in the same order.
                            aMidChange.Add(i);
                            bMidChange.Add(j);
                            break;
                        }
                    }
                }
                // Both arrays lose the skipped entries, and the matching below works only on what
                // remains.
                aMid = RemoveElementsAtIndices(aMid, aMidChange);
                bMid = RemoveElementsAtIndices(bMid, bMidChange);
                len = aMid.Length ;
            }
            
            // Greedy assignment: aArr and bArr hold the still-unmatched start and end positions.
            // newMatch collects [start, end] pairs of indices into aMid and bMid.
            List<int[]> newMatch = new List<int[]>();
            List<int> aArr = new List<int>();
            List<int> bArr = new List<int>();
            for (int i = 0; i < len; i++)
            {
                aArr.Add(i);
                bArr.Add(i);
            }
            
            // Each pass matches exactly one start with one end and removes both, so after len
            // passes every remaining start has an end.
            for (int i = 0; i < len; i++)
            {
                int aArrLength = aArr.Count;
                
                List<Vector3> vecsToCenter = new List<Vector3>();
                for (int j = 0; j < aArrLength; j++)
                {
                    vecsToCenter.Add(aMid[aArr[j]]);
                    vecsToCenter.Add(bMid[bArr[j]]);
                }
                // The centre is the centroid of all unmatched starts and ends together, recomputed
                // each pass as points are removed.
                Vector3 center = GetPosCenter(vecsToCenter); // 先求出中心点

                double[] aDisArr = new double[aArrLength];
                double[] bDisArr = new double[aArrLength];
                for (int j = 0; j < aArrLength; j++)
                {
                    aDisArr[j] = GageLengthSquare(aMid[aArr[j]], center);
                    bDisArr[j] = GageLengthSquare(bMid[bArr[j]], center);
                }

                // These are positions within aArr and bArr, not indices into aMid or bMid;
                // aArr[aMaxIndex] gives the actual start.
                int aMaxIndex = GetIndexOfMaxOrMin(aDisArr); // 把下标返回
                int bMaxIndex = GetIndexOfMaxOrMin(bDisArr);
                
                // Whichever outermost point is farther from the centre is settled first with its
                // nearest partner. Example: farthest start at 100 squared units and farthest end
                // at 64 means the start takes its nearest remaining end.
                if (aDisArr[aMaxIndex] > bDisArr[bMaxIndex])
                {
                    double[] disArr = new double[aArrLength];
                    for (int k = 0; k < aArrLength; k++)
                    {
                        disArr[k] = GageLengthSquare(aMid[aArr[aMaxIndex]],bMid[bArr[k]]);
                    }
                    // Nearest remaining end to that outermost start, by squared distance.
                    int otherIndex = GetIndexOfMaxOrMin(disArr,false);
                    newMatch.Add(new int[] { aArr[aMaxIndex], bArr[otherIndex] });
                    // RemoveAt works by list position, which is why positions rather than values
                    // were returned above.
                    aArr.RemoveAt(aMaxIndex);
                    bArr.RemoveAt(otherIndex);
                }
                else
                {
                    double[] disArr = new double[aArrLength];
                    for (int k = 0; k < aArrLength; k++)
                    {
                        disArr[k] = GageLengthSquare(aMid[aArr[k]], bMid[bArr[bMaxIndex]]);
                    }
                    // Mirror case: the outermost end takes its nearest remaining start.
                    int otherIndex = GetIndexOfMaxOrMin(disArr, false);
                    newMatch.Add(new int[] { aArr[otherIndex], bArr[bMaxIndex] });
                    aArr.RemoveAt(otherIndex);
                    bArr.RemoveAt(bMaxIndex);
                }


            }
            // Reorders the remaining ends so that newBvecs[i] is the end for aMid[i].
            Vector3[] newBvecs = CreateNewBVecs(bMid, newMatch);
            
            // Swap phase: up to swapCount rounds. Each round groups the aircraft that conflict and
            // tries every reassignment of ends inside each small group.
            if (isSwap)
            {
                //下标交换存在优势
                for (int i = 0; i < swapCount; i++)
                {

                    // Conflicts of the current assignment, recomputed each round after the
                    // previous round's swaps.
                    List<int[]> match = AirImitation(aMid, newBvecs);

                    // Aircraft linked by chains of conflicts form one group. Changing ends only
                    // inside a group leaves the others' legs alone.
                    List<List<int>> list = FindConnected(match);//根据交叉路线找到所有互相碰撞的交叉路线的组别
                    // Groups larger than crossingLimit are left as they are, because a group of n
                    // needs n! candidates (6 gives 720).
                    List<List<int>> filteredLists = list.Where(sublist => sublist.Count <= crossingLimit).ToList();//找到碰撞数量小于crossingLimit的组
                    //例如：[[1, 2, 3], [4, 5], [6]]
                    if (filteredLists.Count == 0)
                    {
                        // No group is small enough, so further rounds would change nothing.
                        break;
                    }
                    // Builds a log line such as "[1,2,][4,5,]", with a trailing comma inside each
                    // bracket.
                    string strGroup = "";
                    foreach (List<int> ids in filteredLists)
                    {
                        strGroup += "[";
                        foreach (int id in ids)
                        {
                            strGroup += string.Format("{0},",id);
                        }
                        strGroup += "]";
                    }

                    StrPrint(string.Format("共迭代{0}次交换，第{1}次。共{2}组，交换组为：{3}。", swapCount,i,filteredLists.Count, strGroup));
                    int i1 = 0;
                    foreach (List<int> item in filteredLists)
                    {
                        i1++;
                        StrPrint(string.Format("进度：{0}/{1}。交换组：[{2}]。", i1, filteredLists.Count, string.Join(", ", item)));
                        // itemInit below is the group in its original order, because Permutations
                        // yields the input first.
                        List<List<int>> result = Permutations(item); //全排列不同交换方式
                        List<int> itemInit = result[0];//原始交换方式
                        // Entry 0 is the current assignment (Permutations keeps input order
                        // first), so only alternatives are tried; the current one is the first
                        // candidate instead, and the group is kept when none has fewer conflicts.
                        result.RemoveAt(0);//移除排在第0位的原始方式
                        // keyNum and keyVec hold the tied best candidates so far, starting with
                        // the current assignment and its full conflict count.
                        List<int> keyNum = new List<int> { AirImitation(aMid, newBvecs).Count };
                        List<Vector3[]> keyVec = new List<Vector3[]> { newBvecs };
                        foreach (List<int> perm in result)//遍历所有的排列组合
                        {
                            // Each candidate starts from the current assignment, so aircraft
                            // outside the group keep their ends.
                            Vector3[] newVecsVec = new Vector3[len];
                            Array.Copy(newBvecs, newVecsVec, len);
                            for (int j = 0; j < perm.Count; j++)//该不同的排列组合按照原始方式
                            {
                                // Slot itemInit[j] takes the end that slot perm[j] had. Example:
                                // group [2,5,7] with perm [5,7,2] gives slot 2 the old end of 5,
                                // slot 5 that of 7, and slot 7 that of 2.
                                newVecsVec[itemInit[j]] = newBvecs[perm[j]];
                            }


                            // Conflicts are counted over all aircraft, so a swap that helps the
                            // group but hurts others is measured too.
                            int crossing = AirImitation(aMid, newVecsVec).Count;



                            // A candidate equal to the best count is added as another tie.
                            if (keyNum.Count == 0 || keyNum[0] == crossing)
                            {
                                keyNum.Add(crossing);
                                keyVec.Add(newVecsVec);
                            }
                            else if (keyNum[0] > crossing)
                            {
                                // A strictly better candidate replaces all earlier ties. keyNum
                                // therefore always holds equal counts, and GetRandomMinIndex picks
                                // among all of them.
                                keyNum.Clear();
                                keyVec.Clear();
                                keyNum.Add(crossing);
                                keyVec.Add(newVecsVec);
                            }


                        }

                        // Takes one of the tied best candidates at random.
                        newBvecs = keyVec[GetRandomMinIndex(keyNum)];
                    }
                }


            }

            //最后处理aVec和bVec吻合的项
            if (isStaticSkip)
            {
                // Rebuilds a full-length result in the caller's original index order.
                len = aVecs.Length;
                // This relies on aMidChange listing the removed indices in ascending order, which
                // the outer loop over i produces.
                List<Vector3> containerMid = new List<Vector3>(newBvecs);
                List<Vector3> containerEnd = new List<Vector3>();
                for (int i = 0; i < len; i++)
                {
                    // Skipped aircraft get their own start position as their end. Every other slot
                    // takes the next planned end in order. Example: with 4 aircraft and aMidChange
                    // {1}, the result is [plan0, aVecs[1], plan1, plan2].
                    if (aMidChange.IndexOf(i) != -1)
                    {
                        containerEnd.Add(aVecs[i]);
                    }
                    else
                    {
                        containerEnd.Add(containerMid[0]);
                        containerMid.RemoveAt(0);
                    }
                }
                newBvecs = containerEnd.ToArray();
            }


            // Elapsed whole seconds since the start timestamp.
            unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
            StrPrint(string.Format("用时：{0}秒", unixTimestamp));
            StrPrint("-------智能选择路径计算，结束-------");
            return newBvecs;

        }
        /// <summary>
        /// 错层算法
        /// </summary>
        /// <param name="aVecs">图案a</param>
        /// <param name="bVecs">图案b</param>
        /// <param name="StrPrint">输出语句</param>
        /// <param name="layHight">错开层数的间距，开口变大的方向</param>
        /// <returns>修改后的a，b坐标</returns>
        public static List<List<Vector3>> CollisionLayer(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint,double layHight = 185)
        {
            
            long unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            StrPrint("-------错层，开始-------");
            List<List<Vector3>> list = new List<List<Vector3>>();
            // The same empty list comes back here, for too few coplanar points and on failure.
            // Only the log tells these cases apart.
            List<int[]> kineticCrossing = AirImitation(aVecs, bVecs);
            if(kineticCrossing.Count == 0)
            {
                StrPrint("没有检测到碰撞，故不用添加中间航点");
                StrPrint("-------错层结束-------");
                return list;
            }
            // aMid and bMid are copies that are projected and shifted; the caller's arrays stay
            // unchanged.
            int len = aVecs.Length;
            Vector3[] aMid = aVecs.ToArray();
            Vector3[] bMid = bVecs.ToArray();

            //找到一个一个平面，，将所有的向量映射到该平面
            List<int> mapping = FindMaxPlaneIndices(aVecs);
            // mapping comes from FindMaxPlaneIndices: the three plane-defining starts first, then
            // the other starts found on that plane.
            StrPrint("正在进行“共面”检测，需要一些时间请耐心等待。。。");
            if (mapping.Count < 4)
            {
                StrPrint("a图案至少有4个点以上共面，否则不可执行错层处理");
                StrPrint("-------错层结束-------");
                return list;
            }
            // The plane is fixed by the first three mapping entries, the triple found to hold the
            // most coplanar starts.
            Vector3 vec1 = aMid[mapping[0]];
            Vector3 vec2 = aMid[mapping[1]];
            Vector3 vec3 = aMid[mapping[2]];

            // Every start off that plane and every end is projected onto it. Starts in mapping are
            // only within IsVecsOnPlane's 10-unit tolerance and are left unprojected.
            for (int col = 0; col < len; col++)
            {
                if (!mapping.Contains(col))
                {
                    aMid[col] = CalculateIntersectionPoint(vec1, vec2, vec3, aMid[col]);
                    
                }
                bMid[col] = CalculateIntersectionPoint(vec1, vec2, vec3, bMid[col]);
                
            }
  
  
            //创建该平面的单位法向量
            Vector3 V1 = vec2 - vec1;
            // V1 and V2 span the plane, so their cross product V3 below is its normal.
            Vector3 V2 = vec3 - vec1;
            Vector3 Vnormal = CrossPro(V1, V2);
            Vector3 V3 = Vnormal.Normalized(1);
            //判断碰撞的是哪一架，使其在平面上错开一定层数
            for (int i = 0; i < len; i++)
            {
                // Aircraft are handled in index order, and each shift is visible to later
                // aircraft's tests. j counts attempts from 1.
                int j = 1;
                Vector3 aVec = aMid[i];
                Vector3 bVec = bMid[i];
                // Shifts this aircraft's start and end together, so its leg stays parallel to the
                // plane, until it no longer conflicts with any other aircraft.
                while (OnlyImitation(i,aMid,bMid))
                {
                    // (j+1)/2 is integer division, and odd j goes up while even j goes down. The
                    // offsets are therefore +1, −1, +2, −2 … layers. With layHight 185 that is
                    // +185, −185, +370, −370. Each offset is applied to the saved aVec and bVec,
                    // not added onto the previous shift.
                    Vector3 vec = V3 * ((j + 1)/2 * layHight);
                    if (j % 2 == 1) {
                        aMid[i] = aVec + vec;
                        bMid[i] = bVec + vec;
                    }
                    else
                    {
                        aMid[i] = aVec - vec;
                        bMid[i] = bVec - vec;
                    }
                    j++;
                }
            }
            // All three legs are checked: original start to shifted start, shifted start to
            // shifted end, and shifted end to original end.
            kineticCrossing = AirImitation(aVecs,aMid).Concat(AirImitation(aMid, bMid)).ToList();//a-a2，a2-b
            kineticCrossing = kineticCrossing.Concat(AirImitation(bMid, bVecs)).ToList();//b-b2 
            if(kineticCrossing.Count == 0)
            {
                // On success the two lists are the waypoints to fly through between the original
                // start and end.
                list.Add(aMid.ToList());
                list.Add(bMid.ToList());
                StrPrint("错层成功");
            }
            else
            {
                StrPrint("检测有碰撞，错层失败");
            }
            unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
            StrPrint(string.Format("用时：{0}秒", unixTimestamp));
            StrPrint("-------错层结束-------");
            return list;
        }

        /// <summary>
        /// 随机数种子
        /// </summary>
        public static int RandomSeed { get; set; } = 1;

        /// <summary>
        /// 运行路线之间的平方距离阈值
        /// </summary>
        public static double LineDistanceSquare { get; set; } = 32400;

        /// <summary>
        /// 两机之间最小距离的平方阈值
        /// </summary>
        public static double SpaceBetweenSquare { get; set; } = 62500;

        /// <summary>
        /// When true, GetRingVec builds only the first ring layer. When false it builds one layer
        /// per ring, each at an offset along the path. It is a shared static field, so changing it
        /// affects every later call.
        /// </summary>
        public static bool singleCircle = true;

        /// <summary>
        /// 3D绕行算法(智能绕行算法)
        /// </summary>
        /// <param name="aVecs">A图案各点数据</param>
        /// <param name="bVecs">B图案各点数据</param>
        /// <param name="StrPrint">输出函数</param>
        /// <param name="GetVal">进度条</param>
        /// <param name="cancellationToken">,取消功能必要参数</param>
        /// <param name="isPass">成功；失败</param>
        /// <param name="mappingId">多机对应飞机id</param>
        /// <returns>修改后的a，b坐标</returns>
        public static List<List<Vector3>> ABypassB(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint,Schedule GetVal,CancellationToken cancellationToken, out bool isPass,List<int> mappingId = null)
        {
            // The out value is set first so every return path has it. Cancellation returns null
            // with isPass still false.
            isPass = false;
            long unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            StrPrint("-------3D绕行，开始-------");
            List<List<Vector3>> list = new List<List<Vector3>>();
            // No conflicts on the direct legs gives an empty list with isPass true.
            List<int[]> kineticCrossing = AirImitation(aVecs, bVecs);
            if (kineticCrossing.Count == 0)
            {
                StrPrint("没有检测到碰撞，故不用添加中间航点");
                StrPrint("-------3D绕行，结束-------");
                isPass = true;
                return list;
            }
            int len = aVecs.Length;
            // Default labels are 1-based, so index 0 is logged as aircraft 1. mappingId is used
            // only to name aircraft in the log.
            if (mappingId == null)
            {
                mappingId = new List<int>();
                for(int i = 1; i <= len; i ++)
                {
                    mappingId.Add(i);
                }
            }
            // Only aircraft involved in some conflict are moved; the others keep their default
            // waypoints.
            List<int> planesWithCollision = TwoArrToArr(kineticCrossing);//所有发生碰撞的飞机编号（vecs中的index id）（例如 1，3，4，5...）

            // First attempt: one waypoint per aircraft, starting at the midpoint of its leg.
            List<Vector3> middle = new List<Vector3>();
            for (int i = 0; i < len; i++)
            {

                middle.Add(SetMiddleVec(aVecs[i], bVecs[i], 0.5));//先将所有以middle为基准，随后只修改那些碰撞，将其微小误差
            }
            // times holds the previous conflict count; the loop repeats only while that count
            // strictly drops.
            int times = planesWithCollision.Count;
            while (true)//第一次绕行
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    StrPrint("-------3D绕行操作被取消-------");
                    return null;
                }
                int i = 0;
                foreach(int id in planesWithCollision)//0-n 对应碰撞的个数
                {
                    i++;
                    // Integer percentage of this pass. Example: the 3rd of 8 aircraft reports 37.
                    GetVal(i * 100 / planesWithCollision.Count);
                    // Candidates are a centre point and concentric rings around the leg's
                    // midpoint, across the path. The radius is leg length / 4, clamped to
                    // 300..1500, with rings 5 units apart. Example: a leg of 2000 gives radius
                    // 500, so 100 rings of radius 0 to 495.
                    List<Vector3> ringArr = GetRingVec(aVecs[id], bVecs[id],0.5, 5, 4, 1500, 300, "retrun");//返回面包圈连个环形数组（环中心点集这个环发生了不断地扩大）

                    StrPrint(string.Format("进度：{0}/{1}，本次绕行{2}次", i, planesWithCollision.Count, ringArr.Count));
                    foreach (var r in ringArr)
                    {
                        // Candidates are tried in order, nearest to the midpoint first. The first
                        // one that clears both legs for this aircraft is kept; if none does, the
                        // last ring point tried stays.
                        middle[id] = r;
                        if (!OnlyImitation(id, aVecs, middle) && !OnlyImitation(id, middle, bVecs))
                        {
                            break;
                        }
                    }
                }
                // After all aircraft are moved, both legs are recounted for every pair, because
                // moving one can create conflicts for another.
                kineticCrossing = AirImitation(aVecs, middle).Concat(AirImitation(middle, bVecs)).ToList();//a-a2，a2-b
                planesWithCollision = TwoArrToArr(kineticCrossing);
                // Stops when clear or when the count didn't fall. The next pass only revisits the
                // aircraft still in conflict.
                if (planesWithCollision.Count == 0 || times <= planesWithCollision.Count)
                {
                    times = planesWithCollision.Count;
                    break;
                }
                times = planesWithCollision.Count;
            }

            if (planesWithCollision.Count == 0)
            {
                StrPrint("第一次绕行成功！");
                isPass = true;
                unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
                StrPrint(string.Format("用时：{0}秒", unixTimestamp));
                StrPrint("-------3D绕行，结束-------");
                list.Add(middle);
                return list;
            }

            // Converts indices to their mappingId labels for the log.
            var planesWithCollisionId = planesWithCollision.Select(index => $"{mappingId[index]}号");
            StrPrint(string.Format("共{0}架有碰撞：{1}！",planesWithCollision.Count, string.Join(", ", planesWithCollisionId)));
            StrPrint("第一次绕行未成功!");

            //第二次绕行 中间2个点，6个变量
            bool isEnd = false;
            // The second attempt restarts from the direct-leg conflicts, and the first attempt's
            // waypoints are discarded.
            kineticCrossing = AirImitation(aVecs, bVecs);
            planesWithCollision = TwoArrToArr(kineticCrossing);
            List<Vector3> middle1 = new List<Vector3>();
            List<Vector3> middle2 = new List<Vector3>();
            // Second attempt: two waypoints per aircraft, at 10% and 90% of its leg.
            for (int i = 0; i < len; i++)
            {
                middle1.Add(SetMiddleVec(aVecs[i], bVecs[i], 0.1));//先将所有以middle为基准，随后只修改那些碰撞，将其微小误差
                middle2.Add(SetMiddleVec(aVecs[i], bVecs[i], 0.9));
            }
            
            times = planesWithCollision.Count;
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    StrPrint("-------3D绕行操作被取消-------");
                    return null;
                }
                int i = 0;
                foreach (int id in planesWithCollision)//0-n 对应碰撞的个数
                {
                    i++;
                    GetVal(i * 100 / planesWithCollision.Count);
                    // middleProportion 0 and 1 centre the rings on the start and end points
                    // themselves. The radius is leg length / 10, clamped to 300..600, with rings
                    // 30 units apart.
                    List<Vector3> ringArr1 = GetRingVec(aVecs[id], bVecs[id],0, 30, 10, 600, 300, "retrun");
                    // The current waypoint is tried first, so a waypoint that already works is
                    // kept.
                    ringArr1.Insert(0, middle1[id]);//插入第一个中间变量
                    List<Vector3> ringArr2 = GetRingVec(aVecs[id], bVecs[id], 1, 30, 10, 600, 300, "retrun");
                    ringArr2.Insert(0, middle2[id]);//插入第一个中间变量

                    StrPrint(string.Format("进度：{0}/{1}，本次绕行{2}次", i, planesWithCollision.Count, ringArr1.Count * ringArr2.Count));
                    // Every pair from the two candidate lists is tried until all three legs of
                    // this aircraft are clear.
                    foreach (var r in ringArr1)
                    {
                        middle1[id] = r;
                        foreach (var r2 in ringArr2)
                        {

                            middle2[id] = r2;
                            if (!OnlyImitation(id, aVecs, middle1) && !OnlyImitation(id, middle1, middle2) && !OnlyImitation(id, middle2, bVecs))
                            {
                                isEnd = true;
                                break;
                            }
                            // isEnd is reset after each failed pair, so the outer break fires only
                            // on success.
                            isEnd = false;
                        }
                        if (isEnd) {
                            break;
                        }
                    }
                }
                // Recounts all three legs for all aircraft, as in the first attempt.
                kineticCrossing = AirImitation(aVecs, middle1).Concat(AirImitation(middle1, middle2)).ToList();
                kineticCrossing = kineticCrossing.Concat(AirImitation(middle2, bVecs)).ToList();//a-a2，a2-b
                planesWithCollision = TwoArrToArr(kineticCrossing);
                if (planesWithCollision.Count == 0 || times <= planesWithCollision.Count)
                {
                    times = planesWithCollision.Count;
                    break;
                }
                times = planesWithCollision.Count;
            }


            if (planesWithCollision.Count == 0)
            {
                StrPrint("第二次绕行成功！");
                isPass = true;
                unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
                StrPrint(string.Format("用时：{0}秒", unixTimestamp));
                StrPrint("-------3D绕行，结束-------");
                list.Add(middle1);
                list.Add(middle2);
                return list;
            }

            var planesWithCollisionId1 = planesWithCollision.Select(index => $"{mappingId[index]}号");
            StrPrint(string.Format("共{0}架有碰撞：{1}！", planesWithCollision.Count, string.Join(", ", planesWithCollisionId1)));
            StrPrint("第二次绕行未成功!");
            isEnd = false;

            //第三次绕行 中间3个点，9个变量
            List<Vector3> middle3 = new List<Vector3>();
            // The third attempt keeps middle1 and middle2 as the second attempt left them, and
            // adds middle3 halfway between them.
            for (int i = 0; i < len; i++)
            {
                middle3.Add(SetMiddleVec(middle1[i], middle2[i], 0.5));//先将所有以middle为基准，随后只修改那些碰撞，将其微小误差
            }
            times = planesWithCollision.Count;
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    StrPrint("-------3D绕行操作被取消-------");
                    return null;
                }
                int i = 0;
                foreach (int id in planesWithCollision)//0-n 对应碰撞的个数
                {
                    i++;
                    GetVal(i * 100 / planesWithCollision.Count);
                    // Same rings at start and end but 100 units apart, so each list has fewer
                    // candidates than in the second attempt.
                    List<Vector3> ringArr1 = GetRingVec(aVecs[id], bVecs[id],0, 100, 10, 600, 300, "retrun");
                    ringArr1.Insert(0, middle1[id]);//插入第一个中间变量
                    List<Vector3> ringArr2 = GetRingVec(aVecs[id], bVecs[id], 1, 100, 10, 600, 300, "retrun");
                    ringArr2.Insert(0, middle2[id]);//插入第一个中间变量
                    // Rings around the midpoint between this aircraft's current two waypoints,
                    // with radius a quarter of that distance clamped to 300..1500, 80 units apart.
                    List<Vector3> ringArr3 = GetRingVec(middle1[id], middle2[id], 0.5, 80, 4, 1500, 300, "retrun");


                    StrPrint(string.Format("进度：{0}/{1}，本次绕行{2}次", i, planesWithCollision.Count, ringArr1.Count * ringArr2.Count * ringArr3.Count));
                    // Tries middle3 candidates outermost, then middle1, then middle2, stopping at
                    // the first combination that clears all four legs.
                    foreach (var r3 in ringArr3) {
                        //有时候会出现ringArr1里面元素过多导致大量重复计算，效率低下
                        middle3[id] = r3;
                        foreach (var r1 in ringArr1)
                        {
                            middle1[id] = r1;
                            foreach (var r2 in ringArr2)
                            {

                                middle2[id] = r2;
                                if (!OnlyImitation(id, aVecs, middle1) && !OnlyImitation(id, middle1, middle3) && !OnlyImitation(id, middle3, middle2) && !OnlyImitation(id, middle2, bVecs))
                                {
                                    isEnd = true;
                                    break;
                                }
                                isEnd = false;
                            }
                            if (isEnd)
                            {
                                break;
                            }
                        }
                        if (isEnd)
                        {
                            break;
                        }
                    }
                }
                // All four legs are rechecked: start to middle1, middle1 to middle3, middle3 to
                // middle2, and middle2 to end.
                kineticCrossing = AirImitation(aVecs, middle1).Concat(AirImitation(middle1, middle3)).ToList();//a-a2，a2-b
                kineticCrossing = kineticCrossing.Concat(AirImitation(middle3, middle2)).ToList();
                kineticCrossing = kineticCrossing.Concat(AirImitation(middle2, bVecs)).ToList();
                planesWithCollision = TwoArrToArr(kineticCrossing);
                if (planesWithCollision.Count == 0 || times <= planesWithCollision.Count)
                {
                    times = planesWithCollision.Count;
                    break;
                }
                times = planesWithCollision.Count;
            }


            if (planesWithCollision.Count == 0)
            {
                StrPrint("第三次绕行成功！");
                isPass = true;
                unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
                StrPrint(string.Format("用时：{0}秒", unixTimestamp));
                StrPrint("-------3D绕行，结束-------");
                // The lists are returned in flight order, so middle3 sits between middle1 and
                // middle2.
                list.Add(middle1);
                list.Add(middle3);
                list.Add(middle2);
                return list;
            }

            var planesWithCollisionId2 = planesWithCollision.Select(index => $"{mappingId[index]}号");
            StrPrint(string.Format("共{0}架有碰撞：{1}！", planesWithCollision.Count, string.Join(", ", planesWithCollisionId2)));
            StrPrint("第三次绕行未成功!");
            // Elapsed time is logged on the failure path as well.
            unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTimestamp;
            StrPrint(string.Format("用时：{0}秒", unixTimestamp));
            StrPrint("-------3D绕行，结束-------");
            // If all three attempts fail, an empty list is returned, the same result as when the
            // direct paths had no conflicts; isPass stays false.
            return list;
        }




        /// <summary>
        /// 在半径为radius的圆上，按弦长chordLength等分取点
        /// </summary>
        /// <param name="radius">圆的半径</param>
        /// <param name="chordLength">相邻两点的间距</param>
        /// <returns></returns>
        private static List<Vector3> GetVecsOnCircle(double radius, double chordLength)
        {
            List<Vector3> vectorList = new List<Vector3>();

            // The point count is circumference divided by spacing, truncated, so adjacent points
            // are at least chordLength apart along the arc. Example: radius 10 and spacing 5 give
            // 62.8/5 → 12 points, 30 degrees apart.
            double circumference = 2 * Math.PI * radius;
            int pointCount = (int)(circumference / chordLength);
            double angleIncrement = 2 * Math.PI / pointCount;

            // If pointCount is 0 the loop doesn't run and the list is empty. From GetRingVec,
            // radius i·spacing gives floor(2πi), which is at least 6 points.
            for (int i = 0; i < pointCount; i++)
            {
                double angle = i * angleIncrement;
                // Points lie in the local XY plane with z = 0; GetBasisMatrix's rows place that
                // plane across the path.
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                double z = 0;

                vectorList.Add(new Vector3(x, y, z));
            }

            return vectorList;
        }

        /// <summary>
        /// 计算相应点的基坐标矩阵
        /// </summary>
        /// <param name="aVec">飞机1</param>
        /// <param name="bVec">飞机2</param>
        /// <param name="offCount"></param>
        /// <param name="direction"></param>
        /// <param name="middleProportion"></param>
        /// <param name="layHight"></param>
        private static Matrix GetBasisMatrix(Vector3 aVec, Vector3 bVec, double middleProportion, int offCount, double layHight, string direction)
        {
            // The local path axis is the unit direction from aVec to bVec.
            Vector3 zAxis = (bVec - aVec).Normalized(1);
            // A new Random with the shared seed yields the same helper vector every call, so ring
            // points always start at the same angle around the path.
            Random random = new Random(RandomSeed);
            Vector3 arbitraryVec = new Vector3(random.NextDouble(), random.NextDouble(), random.NextDouble());
            // The cross product with a helper vector gives a direction perpendicular to the path.
            Vector3 xAxis = CrossPro(zAxis, arbitraryVec).Normalized(1);
            // Perpendicular to both unit axes, so the three axes form an orthonormal frame.
            Vector3 yAxis = CrossPro(zAxis, xAxis);
            // Leg length turns the distance offsets below into fractions of the leg.
            double len = (bVec - aVec).GetMag();
            double offSetProportion = middleProportion;

            // "retrun" alternates around middleProportion with integer division on offCount: 0
            // gives 0, 1 gives +1, 2 gives −1, 3 gives +2, 4 gives −2 layers. Example: leg 1000,
            // layHight 5, offCount 3 and middle 0.5 give 0.5 + 2·5/1000 = 0.51.
            if (direction == "retrun")
            {
                if (offCount % 2 == 1)
                    offSetProportion = middleProportion + (offCount + 2) / 2 * layHight / len;
                else
                    offSetProportion = middleProportion - (offCount + 1) / 2 * layHight / len;

            }
            else if (direction == "forward")
            {
                // "forward" moves offCount layers towards bVec. Any direction string other than
                // the three listed keeps middleProportion.
                offSetProportion = middleProportion + offCount * layHight / len;
            }
            else if (direction == "backward")
            {
                // "backward" moves offCount layers towards aVec.
                offSetProportion = middleProportion - offCount * layHight / len;
            }
            //然后 middle和V1计算该 层数的位置开始进行循环
            Vector3 middle = aVec + (bVec - aVec) * offSetProportion;
            
            // Rows 1–3 hold the local axes, with the path direction last, and row 4 the ring
            // centre, so a local point maps to centre + x·yAxis + y·xAxis; GetVecsOnCircle's
            // circles lie across the path.
            Matrix newMa = new Matrix()
            {
                M11 = yAxis.X,
                M12 = yAxis.Y,
                M13 = yAxis.Z,
                M21 = xAxis.X,
                M22 = xAxis.Y,
                M23 = xAxis.Z,
                M31 = zAxis.X,
                M32 = zAxis.Y,
                M33 = zAxis.Z,
                M41 = middle.X,
                M42 = middle.Y,
                M43 = middle.Z
            };
            // The matrix is used with Vector3.Multiply to carry ring points into world space.
            return newMa;
        }

        /// <summary>
        /// 面包圈绕行
        /// </summary>
        /// <param name="aVec">飞机1</param>
        /// <param name="bVec">飞机2</param>
        /// <param name="middleProportion">中间参考点比</param>
        /// <param name="transfer">每次扩充精度</param>
        /// <param name="paunch">精度</param>
        /// <param name="maxPaunchRadius">最大环内大圆半径</param>
        /// <param name="minPaunchRadius">最小环内大圆半径</param>
        /// <param name="direction">绕行路线</param>
        /// <returns></returns>
        public static List<Vector3> GetRingVec(Vector3 aVec,Vector3 bVec,double middleProportion,double transfer,double paunch,double maxPaunchRadius,double minPaunchRadius,string direction = "retrun")
        {
            // Candidates come out in order: ring centre first, then rings of growing radius, so
            // GetRingVec's callers try the smallest deviation first.
            List<Vector3> dataList = new List<Vector3>();


            // Radius is leg length divided by paunch, then clamped to the range below.
            double radius = GageLength(aVec, bVec) / paunch;
            if (radius > maxPaunchRadius)
            {
                radius = maxPaunchRadius;
            }
            // The minimum is applied after the maximum, so if minPaunchRadius exceeds
            // maxPaunchRadius the minimum wins.
            if (radius < minPaunchRadius)
            {
                radius = minPaunchRadius;
            }

            
            // count = ceil(radius / transfer) rings per layer, with radii 0, transfer, 2·transfer
            // and so on. Example: radius 300 and transfer 100 give 3 rings, 1 + 6 + 12 = 19
            // points.
            int count = (int)Math.Ceiling(radius/ transfer);
            int layers = count;

            // singleCircle limits this to layer 0, which is centred at middleProportion.
            if(singleCircle) layers = 1;

            for (int l = 0; l < layers; l++)
            {
                // Each layer gets its own frame, and the layer index shifts the centre along the
                // path by transfer units.
                Matrix newMa = GetBasisMatrix(aVec, bVec, middleProportion, l, transfer, direction);
                for (int i = 0; i < count; i++)
                {
                    // Ring 0 is just the centre point; every other ring is a full circle of
                    // points.
                    if (i != 0)
                    {
                        List<Vector3> vectors = GetVecsOnCircle(i * transfer, transfer);
                        foreach (Vector3 vec in vectors)
                        {
                            // Local circle points become world positions around the layer centre.
                            dataList.Add(vec.Multiply(newMa));
                        }
                    }
                    else
                    {
                        // Row 4 of the frame holds the ring centre, which is added as the first
                        // candidate.
                        dataList.Add(newMa[3]);
                    }
                }
            }
            return dataList;
        }

        /// <summary>
        /// 平面矩阵拉散 需要两个点
        /// </summary>
        /// <param name="aVecs"></param>
        /// <param name="bVecs"></param>
        /// <param name="StrPrint"></param>
        /// <param name="pullingDistance"></param>
        /// <returns></returns>
        public static Vector3[] NormalPull(Vector3[] aVecs, Vector3[] bVecs, SomeCalculateWay StrPrint, double pullingDistance = 300)
        {
            // Copies; only aMid is changed and returned. bMid is flattened for grid analysis.
            Vector3[] aMid = aVecs.ToArray();
            Vector3[] bMid = bVecs.ToArray();
            int num = aMid.Length;
            // Bounding-box centre of the starts, used to decide which side of the grid the starts
            // lie on.
            Vector3 middleVec = GetPosCenter(aMid,false);
            
            for (int i = 0; i < num; i++)
            {
                // End points are flattened to Y=0, so the grid is detected in the horizontal
                // plane.
                bMid[i] = new Vector3(bMid[i].X, 0, bMid[i].Z);
            }
            //0，1，2
            int length = 1;
            // The row length is found where three consecutive ends stop being collinear. Example:
            // rows of 5 keep indices 0 to 4 on a line, indices 3, 4, 5 break it at i=3, so length
            // is 5. If all are collinear, length stays 1.
            for (int i = 0; i < num - 2; i++)
            {
                if (!IsVecsOnLine(bMid[i], bMid[i + 1], bMid[i + 2]))
                {
                    length = i + 2;
                    break;
                }
            }

            // Number of rows, rounded up. Example: 23 points in rows of 5 give 5 rows, the last
            // one partial.
            int width = (int)Math.Ceiling((double)num / length);
            StrPrint(string.Format("{0}行{1}列", width, length));
            if (width > 2)
            {
                // The first point of each row must also lie on a line, or the ends are not a
                // regular grid and null is returned.
                for (int i = 0; i < width - 2; i++)
                {
                    if (!IsVecsOnLine(bMid[i*length], bMid[(i+1)*length], bMid[(i + 2) * length]))
                    {
                        StrPrint("-------降落航点非常规矩阵,故不能做拉散图案操作-------");
                        return null;
                    }
                }
            }
            
            // Normal of the plane through the first three starts.
            Vector3 vecE1 = aMid[1] - aMid[0];
            Vector3 vecE2 = aMid[2] - aMid[0];
            Vector3 normal = CrossPro(vecE1, vecE2);
            Vector3 needMoveVec = normal.Normalized(1);
            // Y is zeroed after normalising, so the shift is horizontal and its length can be
            // below 1.
            needMoveVec.Y = 0;
            // Both signs are compared as points against the first end. The sign that ends up kept
            // is the one whose tip lies farther from bMid[0].
            if (GageLength(needMoveVec, bMid[0]) < GageLength(needMoveVec * -1, bMid[0]))
            {
                needMoveVec *= -1;
            }
            
            // Compares which grid direction is closer to perpendicular to the shift: across rows
            // (bMid[length] − bMid[0]) or along a row (bMid[1] − bMid[0]). The branch chosen
            // decides whether columns or rows are fanned out.
            if (Math.Abs(AngleBetween(bMid[length] - bMid[0], needMoveVec) - 90) < Math.Abs(AngleBetween(bMid[1] - bMid[0], needMoveVec) - 90))
            {
                //行世界存在向量垂直关系，按照行偏移
                for (int i = 0; i < length; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Index of column i in row j; a partial last row ends the inner loop
                        // early.
                        int zonId = j * length + i;
                        if (zonId >= num)
                        {
                            break;
                        }
                        // Whether the start centre is nearer the last column's first end decides
                        // the direction: offsets grow toward that side or away from column 0.
                        if(GageLength(middleVec, bMid[0]) > GageLength(middleVec,bMid[length - 1]))
                        {
                            // Column i moves by (length − i) steps against the shift. Example:
                            // length 4 and distance 300 give 1200, 900, 600, 300.
                            aMid[zonId] -= needMoveVec * (length - i) * pullingDistance;
                        }
                        else
                        {
                            // Column i moves by i steps along the shift. Example: length 4 and
                            // distance 300 give 0, 300, 600, 900.
                            aMid[zonId] += needMoveVec * (i) * pullingDistance;
                        }

                    }
                }
                // Lines through the columns one fifth in from each edge, rounded up, are built
                // from the first two rows. Example: length 10 uses columns 1 and 8. If the start
                // centre lies between them, all starts are moved back by half the larger of the
                // first or last start's displacement.
                if (IsPointBetweenLines(bMid[(int)Math.Ceiling(length / 5.0) - 1], bMid[(int)Math.Ceiling(length / 5.0) - 1 + length], bMid[length - (int)Math.Ceiling(length / 5.0)], bMid[length - (int)Math.Ceiling(length / 5.0) + length], middleVec))
                {
                    // The larger of the first and last start's displacement is halved and
                    // subtracted from every start.
                    if (GageLength(aMid[0], aVecs[0]) > GageLength(aMid[num - 1], aVecs[num - 1]))
                    {
                        Vector3 midMoveOff = (aMid[0] - aVecs[0]) * 0.5;
                        for (int i = 0; i < num; i++)
                        {
                            aMid[i] -= midMoveOff;
                        }
                    }
                    else
                    {
                        Vector3 midMoveOff = (aMid[num - 1] - aVecs[num - 1]) * 0.5;
                        for (int i = 0; i < num; i++)
                        {
                            aMid[i] -= midMoveOff;
                        }
                    }
                }
            }
            else
            {
                //列世界存在向量垂直关系，按照列偏移
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < length; j++)
                    {
                        // Row-major index: row i, position j. A partial last row ends the inner
                        // loop early.
                        int zonId = i * length + j;
                        if (zonId >= num)
                        {
                            break;
                        }
                        // Same side test, comparing distances to the first point of the last row.
                        if (GageLength(middleVec, bMid[0]) > GageLength(middleVec, bMid[length * (width - 1)]))
                        {
                            // Row i moves by (width − i) steps against the shift, so every row
                            // moves.
                            aMid[zonId] -= needMoveVec * (width - i) * pullingDistance;
                        }
                        else
                        {
                            aMid[zonId] += needMoveVec * (i) * pullingDistance;
                        }

                    }
                }
                // Lines through the rows one fifth in from each edge, rounded up, each from its
                // first to its last end. Example: width 10 uses rows 1 and 8. If the start centre
                // lies between them, the half-displacement recentring is applied as in the column
                // branch.
                if (IsPointBetweenLines(bMid[(int)Math.Ceiling(width / 5.0) * length - length], bMid[(int)Math.Ceiling(width / 5.0) * length - 1], bMid[(width - (int)Math.Ceiling(width / 5.0)) * length], bMid[(width - (int)Math.Ceiling(width / 5.0)) * length + length - 1], middleVec))
                {
                    // Recentring as in the column branch: half the larger end displacement is
                    // subtracted from every start.
                    if (GageLength(aMid[0], aVecs[0]) > GageLength(aMid[num - 1], aVecs[num - 1]))
                    {
                        Vector3 midMoveOff = (aMid[0] - aVecs[0]) * 0.5;
                        for (int i = 0; i < num; i++)
                        {
                            aMid[i] -= midMoveOff;
                        }
                    }
                    else
                    {
                        Vector3 midMoveOff = (aMid[num - 1] - aVecs[num - 1]) * 0.5;
                        for (int i = 0; i < num; i++)
                        {
                            aMid[i] -= midMoveOff;
                        }
                    }
                }
            }


            // Only the shifted start points are returned; the ends are left to the caller.
            return aMid;
           
        }
        #endregion
    }


}
