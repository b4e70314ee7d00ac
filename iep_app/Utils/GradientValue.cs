/*
 * Produces stepped display values between a region's center value and a target, handing out only
 * those that move the current value toward the target. SetTargetValue builds a stack from the
 * center to the target, which GetValue pops target-first. GetValue filters each popped entry
 * against the stored current value, which only SetCurrentValue changes. A target equal to the
 * current value leaves the stack empty.
 */
using System;
using System.Collections.Generic;

namespace iep_app.Utils
{
    /// <summary>
    /// 实现相同方向的屏幕显示数值改变过程中的渐变
    /// </summary>
    class GradientValue
    {
        // 过渡值栈
        private Stack<UInt32> _gradient_stack;

        // 目标值
        private UInt32 _target_value;

        // 当前值
        private UInt32 _current_value;

        // 所在区域的中心值
        private UInt32 _center;

        // double类型在调节时的最小值
        private Double _min_diff;

        // 达到目标值的最大步数
        private readonly UInt32 _max_step;

        public GradientValue(UInt32 center, Double min_diff, UInt32 max_step)
        {
            _gradient_stack = new Stack<UInt32>();

            _target_value = UInt32.MaxValue;
            _current_value = UInt32.MaxValue;

            _center = center;

            _min_diff = min_diff;

            _max_step = max_step;
        }

        public void SetCurrentValue(UInt32 current)
        {
            _current_value = current;
        }

        public UInt32 GetCurrentValue()
        {
            return _current_value;
        }

        /// <summary>
        /// 设置目标值
        /// </summary>
        public void SetTargetValue(UInt32 target)
        {
            // 清空临时栈
            _gradient_stack = new Stack<UInt32>();

            // 无需调整时直接返回
            if (target == _current_value)
            {
                // The stack is already cleared, so GetValue now returns null, and _target_value
                // keeps its previous value.
                return;
            }

            _target_value = target;
            // Unsigned subtraction wraps below the center; the Int32 cast turns it back into the
            // signed gap before Abs.
            UInt32 diff = (UInt32)Math.Abs((Int32)(_target_value - _center));
            Double double_step_count = diff / _min_diff;
            Int32 gradient_step = 0;
            if (double_step_count <= _max_step)
            {
                gradient_step = (Int32)Math.Abs(_min_diff);
            }
            else
            {
                // When min_diff would need more than max_step steps, the distance is split into
                // max_step parts, rounded up: diff 150 with max_step 10 gives a step of 15.
                gradient_step = (Int32)Math.Ceiling(diff / (Double)_max_step);
            }
            // A preferred step below one truncates to zero, which would never reach the target.
            gradient_step = Math.Max(gradient_step, 1);
            if (_target_value < _center)
            {
                gradient_step = -gradient_step;
            }
            Int32 index = (Int32)_center;
            while ((index >= _center && index <= _target_value) || (index <= _center && index >= _target_value))
            {
                _gradient_stack.Push((UInt32)index);
                index += gradient_step;
            }

            if (_gradient_stack.Count == 0 || _gradient_stack.Peek() != _target_value)
            {
                _gradient_stack.Push(_target_value);
            }
        }

        /// <summary>
        /// 获取下一个过渡值
        /// </summary>
        /// <returns>null表示已达到目标值</returns>
        public UInt32? GetValue()
        {
            while (_gradient_stack.Count != 0)
            {
                UInt32 value = _gradient_stack.Pop();
                // When the current value lies between center and target, only entries past it and
                // not beyond the target are returned; others are discarded. Example with center
                // 50, step 5, target 80, current 60: 80 comes out first. If the caller then sets
                // current to 80, the remaining 75 down to 50 are all skipped.
                if ((_current_value >= _center && _current_value <= _target_value) || (_current_value <= _center && _current_value >= _target_value))
                {
                    if ((value > _current_value && value <= _target_value) || (value < _current_value && value >= _target_value))
                    {
                        return value;
                    }
                }
                else
                {
                    // 目标值和当前值不在中心的同侧，则直接赋值
                    return value;
                }
            }

            // Reached when the stack is empty, including after every remaining entry was skipped.
            return null;
        }
    }
}
