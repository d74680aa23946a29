/*
 * Approximates a spline from a DSplineController by a chain of samples spaced one fixed
 * straight-line step (sampleLength) apart, so sample i sits at length i × sampleLength and the
 * stretch from the last sample to endPoint makes up the rest of totalLength. The constructor sets
 * IsClosed first and then runs BuildFast or BuildPrecise, which call the controller's SplineInterp
 * with inputs stepping from 0 to 1 and fill the serialized fields. The query methods convert among
 * length, a 0-to-1 time and position using only those fields; closed paths wrap by whole laps,
 * open ones clamp or extrapolate. controller is not a ProtoMember, so it does not survive
 * serialization.
 */
using System.Collections.Generic;
using ClientUpdate;
using Core;
using ProtoBuf;

namespace Startup {
    [ProtoContract]
    public class SplineFollower {
        [ProtoMember(2)]
        private float totalLength;

        // 按等距采样存的点
        [ProtoMember(3)]
        private ArcSample[] samples;

        [ProtoMember(4)]
        private Vector3D startPoint;

        [ProtoMember(5)]
        private Vector3D endPoint;


        private DSplineController controller;

        [ProtoMember(6)]
        private float sampleLength;

        [ProtoContract]
        public struct ArcSample {
            [ProtoMember(1)]
            public Vector3D Position;

            [ProtoMember(2)]
            public float Time;
        }

        private bool isClosed;

        [ProtoMember(1)]
        public bool IsClosed {
            get { return this.isClosed; }
            protected set { isClosed = value; }
        }

        public SplineFollower() { }

        /// <summary>
        /// pLengthMax becomes sampleLength. IsClosed must be set before building because BuildFast
        /// reads it to choose endPoint.
        /// </summary>
        public SplineFollower(DSplineController pOwner, float pLengthMax, bool pClosed,
            bool pForcePrecise = false) {
            this.IsClosed = pClosed;
            if (pForcePrecise) {
                this.BuildPrecise(pOwner, pLengthMax);
            } else {
                this.BuildFast(pOwner, pLengthMax);
            }
        }

        public DSplineController GetController() {
            return this.controller;
        }

        /// <summary>
        /// 获取某段点
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ArcSample GetSample(int index) {
            return this.samples[index];
        }

        public int GetSampleCount() {
            return this.samples.Length;
        }

        /// <summary>
        /// 输入一个点，返回它到曲线的距离
        /// </summary>
        /// <param name="point">输入点</param>
        /// <param name="planar">是否只按平面计算</param>
        /// <returns></returns>
        public float DistanceToCurve(Vector3D point, bool planar = false) {
            // Finds the nearest length, turns it back into a point on the curve and measures the
            // offset to it; the planar form zeroes agM and keeps agl and agm, matching
            // SqrDistance.
            var length = this.GetLengthFromPosition(point, planar);
            var nearest = this.GetPositionAtLength(length);
            var offset = nearest - point;
            if (planar) {
                offset.agM = 0f;
            }
            return MathUtil.H(offset.agl * offset.agl + offset.agM * offset.agM + offset.agm * offset.agm);
        }


        public float GetTotalLength() {
            return this.totalLength;
        }

        /// <summary>
        ///  输入一个点，找出最靠近它的长度
        /// </summary>
        /// <param name="point">输入点</param>
        /// <param name="planar">是否只按平面计算</param>
        /// <returns></returns>
        public float GetLengthFromPosition(Vector3D point, bool planar = false) {
            // Coarse pass: only every hundredth sample is checked, then a fine pass searches
            // around the best one. With 350 samples the coarse pass tests 0, 100, 200 and 300; if
            // 200 wins, the fine pass covers indices 101 to 299.
            var step = 100;
            var nearestIndex = -1;
            var nearestDist = float.MaxValue;
            var count = this.samples.Length;
            for (var i = 0; i < count; i += step) {
                var samplePos = this.samples[i].Position;
                var dist = this.SqrDistance(samplePos, point, planar);
                if (dist < nearestDist) {
                    nearestDist = dist;
                    nearestIndex = i;
                } else if (i == 0) {
                    Logger.A("GetLengthFromPosition i==0");
                    return 0;
                }
            }
            // nearestIndex stays -1 only when there are no samples.
            if (nearestIndex < 0) {
                Logger.A("GetLengthFromPosition nearestIdx<0");
                return 0;
            }
            // endPoint acts as a virtual sample at index count, so the tail past the last sample
            // can win; its length is then forced to totalLength.
            var endDist = this.SqrDistance(this.endPoint, point, planar);
            if (endDist < nearestDist) {
                nearestDist = endDist;
                nearestIndex = count;
            }
            var from = nearestIndex - step + 1;
            if (from < 0) {
                from = 0;
            }
            var to = nearestIndex + step;
            if (to > count) {
                to = count;
            }
            for (; from < to; from++) {
                var candidatePos = this.samples[from].Position;
                var candidateDist = this.SqrDistance(candidatePos, point, planar);
                if (candidateDist < nearestDist) {
                    nearestDist = candidateDist;
                    nearestIndex = from;
                }
            }
            // Refinement: the vectors from the chosen sample back to its predecessor and forward
            // to its successor are set against the vector to the point. At index 0 the back vector
            // becomes the reversed forward one, and at the end point the forward one is the
            // reversed back one.
            Vector3D prevDir, nextDir;
            var baseLength = nearestIndex * this.sampleLength;
            var basePos = nearestIndex == count ? this.endPoint : this.samples[nearestIndex].Position;
            if (nearestIndex == 0) {
                prevDir = this.startPoint;
            } else {
                prevDir = this.samples[nearestIndex - 1].Position - basePos;
            }
            if (nearestIndex == count) {
                nextDir = prevDir * -1;
                baseLength = this.totalLength;
            } else if (nearestIndex == count - 1) {
                nextDir = this.endPoint - basePos;
            } else {
                nextDir = this.samples[nearestIndex + 1].Position - basePos;
            }
            if (nearestIndex == 0) {
                prevDir = nextDir * -1;
            }
            var toPoint = point - basePos;
            float backProj, forwardProj;
            if (planar) {
                backProj = (prevDir.agl * toPoint.agl + prevDir.agm * toPoint.agm) /
                           MathUtil.H(prevDir.agl * prevDir.agl + prevDir.agm * prevDir.agm);
                forwardProj = (nextDir.agl * toPoint.agl + nextDir.agm * toPoint.agm) /
                              MathUtil.H(nextDir.agl * nextDir.agl + nextDir.agm * nextDir.agm);
            } else {
                backProj = Vector3D.a(prevDir, toPoint) / prevDir.C();
                forwardProj = Vector3D.a(nextDir, toPoint) / nextDir.C();
            }

            // 如果在左边，就以上个为基准往前加
            // 如果在右边，就以上个为基准往后加
            float length;
            // With sampleLength 2 and chosen index 5, baseLength is 10, and a back projection of
            // 0.5 gives 9.5; a non-positive back projection uses the forward one instead.
            if (backProj > 0) {
                length = baseLength - backProj;
            } else {
                length = baseLength + forwardProj;
            }

            // Closed paths wrap by one lap only. Open ones are left unclamped, so a point before
            // the start gives a negative length and one past the end gives more than totalLength,
            // which GetTimeFromPosition passes on.
            if (this.IsClosed) {
                if (length < 0) {
                    length += totalLength;
                }
                if (length >= this.totalLength) {
                    length -= this.totalLength;
                }
            }
            return length;
        }

        /// <summary>
        /// 已知 0 到 1 的时间比例，输出对应长度
        /// </summary>
        /// <param name="time">时间比例</param>
        /// <returns></returns>
        public float GetLengthAt(float time) {
            if (this.samples.Length < 2) {
                return 0;
            }
            var piecesOfAroundI = 0;
            var reversed = false;

            // Open paths clamp time to 0 and 1. Closed paths split off whole laps by truncation
            // toward zero, and a negative remainder is shifted up one lap with reversed set: -1.25
            // gives laps 1 and time 0.75, and -0.25 gives laps 0 and time 0.75.
            if (this.IsClosed == false) {
                if (time <= 0f) {
                    return 0;
                }
                if (time >= 1f) {
                    return this.totalLength;
                }
            } else {
                piecesOfAroundI = (int)time;
                time -= piecesOfAroundI;
                if (time < 0) {
                    reversed = true;
                    piecesOfAroundI = -piecesOfAroundI;
                    time++;
                }
            }

            // The search narrows low to the last sample whose Time is below time, and piece moves
            // to high when even that sample's Time is lower. With Times 0, 0.3, 0.6, 0.9 and time
            // 0.7, piece is 2.
            int low = 0, high = this.samples.Length - 1;
            while (high - low > 1) {
                var j = (low + high) / 2;
                var t = this.samples[j].Time;
                if (t < time) {
                    low = j;
                } else {
                    high = j;
                }
            }
            var piece = low;
            if (this.samples[high].Time < time) {
                piece = high;
            }

            // 如果是最后一点
            float length;
            // Within a piece the length is interpolated by Time: time 0.7 between Times 0.6 and
            // 0.9 gives ratio 1/3 and 2.33 × sampleLength. Past the last sample its length blends
            // toward totalLength as time runs on to 1; last Time 0.9 and time 0.95 land halfway.
            if (piece == this.samples.Length - 1) {
                var lastRatio = (time - this.samples[piece].Time) / (1f - this.samples[piece].Time);
                length = (1f - lastRatio) * piece * this.sampleLength +
                         lastRatio * this.totalLength;
            } else {
                var ratio = (time - this.samples[piece].Time) / (this.samples[piece + 1].Time -
                                                                  this.samples[piece].Time);
                length = ((1f - ratio) * piece + ratio * (piece + 1)) * this.sampleLength;
            }
            // Undoes the shift for negative times: with laps 1 and length L at 0.75, the result is
            // -T + (L - T); when L = 0.75T this is -1.25T, matching the input.
            if (reversed) {
                length -= this.totalLength;
                piecesOfAroundI = -piecesOfAroundI;
            }
            var result = piecesOfAroundI * this.totalLength + length;
            if (result > this.totalLength) {
                Logger.A(this.IsClosed, "result > mCurveLength on open spline");
            }
            return result;
        }

        /// <summary>
        /// 在给定的采样点范围内，找出最靠近输入点的长度
        /// </summary>
        /// <param name="point">输入点</param>
        /// <param name="start">范围起点</param>
        /// <param name="end">范围终点</param>
        /// <param name="planar">是否只按平面计算</param>
        /// <returns></returns>
        public float GetLengthInRange(Vector3D point, float start, float end, bool planar = false) {
            // start and end are sample indices, not lengths, and a negative span wraps by the
            // sample count. With 10 samples, start 8 and end 2 give a span of 4, visiting 8, 9,
            // the end point as index 10, then 1 and 2.
            var range = end - start;
            if (range < 0) {
                range += this.samples.Length;
            }
            var count = this.samples.Length;
            var bestIndex = -1;
            var bestDist = float.MaxValue;
            for (var k = 0; k <= (int)range; k++) {
                float dist;
                var rawIndex = (int)start + k;
                int index;
                if (rawIndex == count) {
                    index = rawIndex;
                    dist = this.SqrDistance(this.endPoint, point, planar);
                } else {
                    index = rawIndex % count;
                    var samplePos = this.samples[index].Position;
                    dist = this.SqrDistance(samplePos, point, planar);
                }
                if (dist < bestDist) {
                    bestDist = dist;
                    bestIndex = index;
                }
            }
            // The refinement from here matches GetLengthFromPosition, but only around the best
            // index found in the range.
            Vector3D before, after;
            var lengthAtBest = bestIndex * this.sampleLength;
            var bestPos = bestIndex == count ? this.endPoint : this.samples[bestIndex].Position;
            if (bestIndex == 0) {
                before = this.startPoint;
            } else {
                before = this.samples[bestIndex - 1].Position - bestPos;
            }
            if (bestIndex == count) {
                after = before * -1;
                lengthAtBest = this.totalLength;
            } else if (bestIndex == count - 1) {
                after = this.endPoint - bestPos;
            } else {
                after = this.samples[bestIndex + 1].Position - bestPos;
            }
            if (bestIndex == 0) {
                before = after * -1;
            }
            var offset = point - bestPos;
            float beforeProj, afterProj;
            if (planar) {
                beforeProj = (before.agl * offset.agl + before.agm * offset.agm) /
                             MathUtil.H(before.agl * before.agl + before.agm * before.agm);
                afterProj = (after.agl * offset.agl + after.agm * offset.agm) /
                            MathUtil.H(after.agl * after.agl + after.agm * after.agm);
            } else {
                beforeProj = Vector3D.a(before, offset) / before.C();
                afterProj = Vector3D.a(after, offset) / after.C();
            }
            float result;
            if (beforeProj > 0) {
                result = lengthAtBest - beforeProj;
            } else {
                result = lengthAtBest + afterProj;
            }
            if (this.IsClosed) {
                if (result < 0) {
                    result += this.totalLength;
                }
                if (result >= this.totalLength) {
                    result -= this.totalLength;
                }
            }
            return result;
        }

        /// <summary>
        /// 已知长度，输出节点坐标
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public Vector3D GetPositionAtLength(float length) {
            // Open paths clamp negative lengths to the first sample and the far end to endPoint.
            // Closed paths add whole laps to negative lengths.
            if (length < 0) {
                if (false == this.IsClosed) {
                    return this.samples[0].Position;
                }
                while (length < 0) {
                    length += this.totalLength;
                }
            }
            if (length >= this.totalLength) {
                if (false == this.IsClosed) {
                    return this.endPoint;
                }
                while (length > this.totalLength) {
                    length -= this.totalLength;
                }
            }
            // Sample i sits at i × sampleLength, so the index is length / sampleLength and the
            // remainder blends toward the next sample, or toward endPoint after the last one. With
            // sampleLength 2, length 5 gives the midpoint of samples 2 and 3.
            var position = length / this.sampleLength;
            var i = (int)position;

            var fraction = position - i;
            if (i == this.samples.Length - 1) {
                return (1 - fraction) * this.samples[i].Position + fraction * this.endPoint;
            }
            return (1 - fraction) * this.samples[i].Position + fraction * this.samples[i + 1].Position;
        }


        /// <summary>
        /// 已知时间比例，输出坐标
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Vector3D GetPosition(float time) {
            // Composes GetLengthAt and GetPositionAtLength, so laps and open-path clamping follow
            // their rules.
            return this.GetPositionAtLength(this.GetLengthAt(time));
        }


        /// <summary>
        /// 已知时间比例，求对应的切线方向
        /// </summary>
        /// <param name="tangent">输出向量</param>
        /// <param name="time">输入时间比例</param>
        /// <returns></returns>
        public bool TryGetTangent(out Vector3D tangent, float time) {
            if (this.samples.Length < 2) {
                tangent = Vector3D.agr;
                return false;
            }
            if (this.IsClosed) {
                time -= (int)time;
            } else {
                time = MathUtil.A(time, 0f, 1f);
            }


            // 根据时间比例确定所在段
            var piece = (int)((this.samples.Length - 1) * time);
            var next = piece + 1;
            if (next > this.samples.Length - 1) {
                next -= this.samples.Length;
            }

            // 计算在这一段中的百分比
            var ratio = (time - this.samples[piece].Time) / (this.samples[next].Time - this.samples[piece].Time);

            var prevIndex = piece - 1;
            var nextIndex = piece + 1;
            var fromIndex = piece;
            var toIndex = piece + 2;
            // 闭合段和开放段分别处理
            if (this.IsClosed) {
                // 越界点索引调整
                if (prevIndex < 0) {
                    prevIndex += this.samples.Length;
                }
                if (nextIndex > this.samples.Length - 1) {
                    nextIndex -= this.samples.Length;
                }
                if (toIndex > this.samples.Length - 1) {
                    toIndex -= this.samples.Length;
                }
            } else {
                // 越界点索引调整
                prevIndex = MathUtil.A(prevIndex, 0);
                nextIndex = MathUtil.a(nextIndex, this.samples.Length - 1);
                toIndex = MathUtil.a(toIndex, this.samples.Length - 1);
            }

            // 算出两段的两个向量
            var first = this.samples[nextIndex].Position - this.samples[prevIndex].Position;
            var second = this.samples[toIndex].Position - this.samples[fromIndex].Position;

            // 线性插值
            tangent = Vector3D.A(first, second, ratio);

            // 单位化
            tangent.B();
            return true;
        }

        /// <summary>
        /// 输入长度，返回对应的 0 到 1 时间比例
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public float GetNormalizedTime(float length) {
            if (this.samples.Length < 2) {
                return 0;
            }
            var negative = false;
            var piecesOfAroundI = 0; // 没走完一圈则为0

            // Open paths pass out-of-range lengths through unscaled: -3 returns -3, and a length 2
            // beyond totalLength returns 3.
            if (this.IsClosed == false) {
                if (length < 0f) {
                    return length;
                }
                if (length > this.totalLength) {
                    return 1f + length - this.totalLength;
                }
            } else {
                // Closed paths strip whole laps, and a negative length is mirrored to totalLength
                // minus its size and rebuilt as a negative time below; a positive length keeps
                // only its place within the lap, since the lap count is used only on the negative
                // path.
                if (length < 0) {
                    negative = true;
                    length = -length;
                }

                while (length > this.totalLength) {
                    length -= this.totalLength;
                    piecesOfAroundI++;
                }
                if (negative) {
                    length = this.totalLength - length;
                }
            }

            float position = length / this.sampleLength;
            var piece = (int)position;

            if (piece >= this.samples.Length) {
                return 1;
            }

            var t = position - piece;
            // Lengths in the stretch after the last sample blend its Time toward 1 by the fraction
            // of sampleLength covered.
            if (piece >= this.samples.Length - 1) {
                return this.samples[piece].Time * (1f - t) + t;
            }
            var result = this.samples[piece].Time * (1f - t) + this.samples[piece + 1].Time * t;
            // With no laps a mirrored time r becomes r - 1, so -0.25 lap mirrored to 0.75 comes
            // back as -0.25.
            if (negative) {
                result = -(piecesOfAroundI + 1f - result);
            }
            return result;
        }

        /// <summary>
        /// 输入一个空间点，输出长度比例
        /// </summary>
        /// <param name="point"></param>
        /// <param name="planar">是否只按平面计算</param>
        /// <returns></returns>
        public float GetTimeFromPosition(Vector3D point, bool planar = false) {
            // Open-path lengths outside the curve, which GetLengthFromPosition can return, are
            // passed on in the same unscaled form GetNormalizedTime uses.
            var length = this.GetLengthFromPosition(point, planar);
            if (length < 0f) {
                return length;
            }
            if (length > this.totalLength) {
                return 1f + length - this.totalLength;
            }
            return this.GetNormalizedTime(length);
        }

        /// <summary>
        /// 输入时间比例，直接从插值器求坐标
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private Vector3D EvaluatePosition(float time) {
            // controller is set only by the build methods, so this needs a built instance; the
            // pose the call fills is discarded.
            var position = Vector3D.agr;
            var pose = new CameraPose();

            this.controller.SplineInterp.A(time, ref position, ref pose);
            return position;
        }


        /// <summary>
        /// 计算两点的平方距离
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="planar">是否只按平面计算</param>
        /// <returns></returns>
        private float SqrDistance(Vector3D from, Vector3D to, bool planar) {
            // Callers only compare these values; the planar form drops agM.
            var diff = to - from;
            var sqr = planar ? diff.agl * diff.agl + diff.agm * diff.agm : diff.b();
            return sqr;
        }


        private void BuildPrecise(DSplineController pOwner, float pSampleLength) {
            this.controller = pOwner;
            var spline = this.controller.SplineInterp;
            this.sampleLength = pSampleLength;
            this.startPoint = spline.A(0f);


            var degree = 0.25f / spline.A(); // 采样限制。控制长度计算的精细程度
            var min_t = 0f;
            // 采样步长的平方
            var sqrDist = pSampleLength * pSampleLength;
            var pos = spline.A(0);
            // 第一个长度点是开头
            ArcSample li;
            li.Position = pos;
            li.Time = 0f;


            List<ArcSample> list = new List<ArcSample>();
            list.Add(li);


            //主循环，存档长度及其对应的点
            while (min_t < 1) {
                // Search phase: starting from the current input min_t, the probe grows by degree
                // until its chord from the last sample pos reaches sampleLength or the input would
                // pass 1.
                var mintemp = 0f;
                var maxtemp = degree;
                // 按 degree 往前试，直到距离大于采样步长为止
                while (min_t + maxtemp < 1) {
                    var tempPos = this.EvaluatePosition(min_t + maxtemp);
                    var tempSqrDist = (tempPos - pos).b();
                    if (tempSqrDist < sqrDist) {
                        maxtemp += degree;
                    } else {
                        break;
                    }
                }

                // 超出终点时，若到终点的距离都不够一个步长则结束
                if (min_t + maxtemp > 1) {
                    maxtemp = 1 - min_t;
                    var tempPos = this.EvaluatePosition(1f);
                    if ((tempPos - pos).b() < sqrDist) {
                        break;
                    }
                }

                // 二分逼近下一个采样点
                float step; // 这个sample的步长
                // Bisection between mintemp and maxtemp, halving until the bracket is under
                // 0.00001, settles on an offset whose chord to pos is about sampleLength, so
                // consecutive samples are one step apart.
                while (true) {
                    step = (mintemp + maxtemp) / 2;
                    if (maxtemp - mintemp < 0.00001f)
                        break; // 保证精确度
                    // 待精确点
                    var time = min_t + step;
                    if (time > 1) {
                        Logger.A("temptime > 1");
                    }

                    var loosePoint = this.EvaluatePosition(time);
                    var looseSqrDist = (loosePoint - pos).b();
                    if (looseSqrDist > sqrDist) {
                        maxtemp = step;
                    } else {
                        mintemp = step;
                    }
                }

                min_t += step;
                pos = this.EvaluatePosition(min_t);
                ArcSample e;
                e.Position = pos;
                e.Time = min_t;
                list.Add(e);
            }

            this.endPoint = this.EvaluatePosition(1f);
            this.samples = list.ToArray();
            // 最后一个采样点到终点的长度
            this.totalLength = (this.samples.Length - 1) * pSampleLength + (this.endPoint - pos).C();
        }


        private void BuildFast(DSplineController pOwner, float pSampleLength) {
            this.controller = pOwner;
            this.sampleLength = pSampleLength;


            var spline = pOwner.SplineInterp;
            this.startPoint = spline.A(0);


            // len的平方
            var sqrDist = pSampleLength * pSampleLength;
            var sampleOffset = 1f / spline.Length;

            // 精度是0.001
            var accuracy = sampleOffset * 0.001f;
            var pos = spline.A(0);

            var min_t = 0f;
            var sum_len = 0f;


            // 每一段的长度
            var segmentLength = pSampleLength / spline.Length;

            List<ArcSample> list = new List<ArcSample>();

            ArcSample li;
            li.Position = pos;
            li.Time = 0f;
            list.Add(li);

            // 主循环
            while (min_t < 1f) {
                // Re-evaluates the spline at the last sample's input before probing further.
                var loosePoint = spline.A(min_t);
                var looseSqrDist = (loosePoint - pos).b();

                // 逼近
                while (looseSqrDist < sqrDist && min_t < 1) {
                    var advance = (sqrDist - looseSqrDist) * sampleOffset * 0.4f;
                    if (advance < accuracy) {
                        advance = accuracy;
                    }
                    min_t += advance;
                    if (min_t > 1) {
                        min_t = 1;
                    }
                    loosePoint = spline.A(min_t);
                    looseSqrDist = (loosePoint - pos).b();
                }

                // Reaching input 1 before a full step ends sampling; the tail shorter than a step
                // is left to endPoint.
                if (min_t >= 1)
                    break;

                sum_len += segmentLength;

                // add
                ArcSample e;
                e.Position = loosePoint;
                // Time is first the running count × segmentLength and is divided by sum_len below,
                // giving evenly spaced values: 4 added samples give 0, 0.25, 0.5, 0.75 and 1.
                e.Time = sum_len;
                list.Add(e);

                pos = loosePoint;
            }

            // 处理闭合和开放段对最后一点处理。
            if (this.IsClosed) {
                this.endPoint = li.Position;
            } else {
                // 开放段的最后一点取样条终点
                this.endPoint = spline.A(1f);
            }

            // 最后一点和终点重合
            if (this.endPoint.Equals(list[list.Count - 1].Position)) {
                list.RemoveAt(list.Count - 1);
            }

            // 调整到0-1之间
            this.samples = list.ToArray();
            for (var j = 0; j < list.Count; j++) {
                this.samples[j].Time = this.samples[j].Time / sum_len;
            }

            this.totalLength = (this.samples.Length - 1) * pSampleLength +
                       (this.endPoint - this.samples[this.samples.Length - 1].Position).C();
        }
    }
}
